/*
 * Saves one OOTD project draft as indented JSON in a single file under the app root, and restores
 * it. Save stamps the time and writes the whole state. Load returns null unless the file parses,
 * has a Recipe, and the identity and asset files it names still exist. Clear deletes the file.
 * Media are stored only as paths, so a draft is usable only while those files remain on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.App.Platform
{
    /// <summary>OOTD 项目状态：保存的是恢复草稿所需的稳定数据，媒体仍以文件路径引用。</summary>
    public sealed class OotdProjectState
    {
        public int Version { get; set; } = 1;
        public int InputMode { get; set; }
        /// <summary>
        /// When a field is missing from the JSON, deserialization keeps these initializer values.
        /// </summary>
        public int DurationSeconds { get; set; } = 10;
        public int LookCount { get; set; } = 5;
        public string IdentityPath { get; set; } = "";
        public List<string> AssetPaths { get; set; } = new List<string>();
        /// <summary>
        /// Load treats a null Recipe as no saved project, so a state saved without one is never
        /// restored.
        /// </summary>
        public JsonObject? Recipe { get; set; }
        public JsonArray? Plans { get; set; }
        public JsonNode? Novelty { get; set; }
        public List<OotdProjectScene> Scenes { get; set; } = new List<OotdProjectScene>();
        public bool MusicEnabled { get; set; } = true;
        public string MusicTrackId { get; set; } = "";
        public string MusicTrackTitle { get; set; } = "";
        public string ReferenceVideoPath { get; set; } = "";
        /// <summary>
        /// Stored as Unix seconds in UTC; Save overwrites whatever the caller set.
        /// </summary>
        public long SavedAt { get; set; }
    }

    public static class OotdProjectStore
    {
        /// <summary>
        /// Case-insensitive matching lets property-name casing in the file differ from these names.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true
        };

        public static string PathFile
        {
            // The path is fixed, so each Save replaces the previous draft and only one project is
            // kept.
            get { return Path.Combine(AppPaths.RootDirectory, "ootd", "project.json"); }
        }

        /// <summary>项目文件损坏、依赖素材丢失时按“未保存项目”处理，避免用户被阻塞。</summary>
        public static OotdProjectState? Load()
        {
            try
            {
                if (!File.Exists(PathFile)) return null;
                var state = JsonSerializer.Deserialize<OotdProjectState>(File.ReadAllText(PathFile, Encoding.UTF8), Options);
                if (state == null || state.Recipe == null) return null;
                // An empty IdentityPath means no identity image and is not checked; scene image,
                // video and reference paths are not checked here either.
                if (!string.IsNullOrWhiteSpace(state.IdentityPath) && !File.Exists(state.IdentityPath)) return null;
                // One missing asset discards the whole draft; an empty list passes.
                foreach (var path in state.AssetPaths) if (!File.Exists(path)) return null;
                return state;
            }
            catch (Exception)
            {
                // Any failure, including malformed JSON, is reported the same way as no saved
                // project.
                return null;
            }
        }

        public static void Save(OotdProjectState state)
        {
            try
            {
                state.SavedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                Directory.CreateDirectory(Path.GetDirectoryName(PathFile)!);
                // Only IOException is swallowed; other exception types reach the caller.
                File.WriteAllText(PathFile, JsonSerializer.Serialize(state, Options), Encoding.UTF8);
            }
            catch (IOException) { }
        }

        public static void Clear()
        {
            // IO and permission errors are ignored, leaving the file in place.
            try { if (File.Exists(PathFile)) File.Delete(PathFile); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
