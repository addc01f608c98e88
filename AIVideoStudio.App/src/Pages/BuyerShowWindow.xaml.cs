/*
 * Wraps a photo batch for display as a card, with labels for photo count, styling mode and
 * visibility, where Public or Remote wins over BuiltIn.
 */
namespace AIVideoStudio.App.Pages {
    public sealed class PhotoBatchCard
    {
        public required Core.Models.BuyerShowPhotoBatch Batch { get; init; }
        public string Name => Batch.Name;
        public string PhotoCountLabel => $"{Batch.Photos.Count} 张";
        public string StyleLabel => Batch.AutoStyle ? "自动搭配" : "沿用照片穿搭";

        public string VisibilityLabel => Batch.Public || Batch.Remote ? "公共" : Batch.BuiltIn ? "内置" : "私有";
        public Microsoft.UI.Xaml.Media.ImageSource CoverSource { get; init; }
    }
}
