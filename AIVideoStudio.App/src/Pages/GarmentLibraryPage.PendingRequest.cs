namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage
{
    public sealed partial record PendingRequest
    {
        /// <summary>The gallery tab the request's result shows in: videos, pictures generated from
        /// materials (model photos), style analyses, and boards and looks for every other kind.</summary>
        public string Type => Kind switch
        {
            "VIDEO" => "VIDEO",
            "MATERIAL_REUSE" => "MODEL_PHOTO",
            "ANALYSIS" => "STYLE",
            _ => "LOOK_BOARD",
        };
    }
}
