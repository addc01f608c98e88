/*
 * Looks up a library model by a board reference, matching both the model id and the photo hash,
 * with the hash compared case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Controls;

public static class BatchPersonIdentity
{
    /// <summary>
    /// Returns the first model that matches in enumeration order, or null when no model has both
    /// the same id and the same hash.
    /// </summary>
    public static LibraryModel? Original(CloudGarmentClient.BoardModelReference reference, IEnumerable<LibraryModel> models)
        => models.FirstOrDefault(x => x.ModelId == reference.ModelId && x.Sha256.Equals(reference.PhotoSha256, StringComparison.OrdinalIgnoreCase));
}
