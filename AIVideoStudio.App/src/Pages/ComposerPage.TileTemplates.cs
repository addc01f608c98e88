using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage
{
#if false // second copy: ExtraImageSlotTemplate (.ItemTemplates.cs) is this message as the slot list's item template
    /// <summary>
    /// Problem message of an extra image slot (ExtraImageSlot), visible only
    /// while the slot reports a problem.
    /// </summary>
    private static TextBlock CreateExtraImageSlotMessage() => (TextBlock)XamlReader.Load("""
        <TextBlock xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                   Text="{Binding Message}"
                   Visibility="{Binding HasProblem, Converter={StaticResource BoolToVisibility}}" />
        """);
#endif

    /// <summary>
    /// Thumbnail of a local image (LocalImageItem); the root and its button carry
    /// the item itself in Tag: double-tap the thumbnail to open it, its ✕ removes it.
    /// </summary>
    private static DataTemplate CreateLocalImageItemTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Grid Tag="{Binding Mode=OneTime}" Width="72" Height="72" Background="Transparent">
                <Image platform:AsyncImage.Path="{Binding Path, Mode=OneTime}" Stretch="UniformToFill" />
                <Button Name="Element442" Tag="{Binding Mode=OneTime}" Content="✕" HorizontalAlignment="Right" VerticalAlignment="Top" />
            </Grid>
        </DataTemplate>
        """);

    /// <summary>
    /// Clothing tile of the photo strip (ExtraImageSlot): its thumbnail shows it in the preview, its ✕
    /// removes it; a tile with no file (the add tile) shows nothing.
    /// </summary>
    private static DataTemplate CreatePhotoClothingTileTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Grid Visibility="{Binding HasFile, Converter={StaticResource BoolToVisibility}}">
                <Button Name="Element205" Tag="{Binding}" Padding="0">
                    <Image Width="56" Height="72" Stretch="UniformToFill" platform:AsyncImage.Path="{Binding Path}" />
                </Button>
                <Button Name="Element206" Tag="{Binding}" Content="✕" HorizontalAlignment="Right" VerticalAlignment="Top" />
            </Grid>
        </DataTemplate>
        """);

    /// <summary>
    /// Video source tile (VideoSourceTile): the thumbnail in its select button, selection marker,
    /// ✕ carrying the file path, and the move menu on the tile's context menu.
    /// </summary>
    private static DataTemplate CreateVideoSourceTileTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Grid>
                <Grid.ContextFlyout>
                    <MenuFlyout>
                        <MenuFlyoutItem Name="Element452" Tag="{Binding Index, Mode=OneTime}" Text="上移" />
                        <MenuFlyoutItem Name="Element453" Tag="{Binding Index, Mode=OneTime}" Text="下移" />
                    </MenuFlyout>
                </Grid.ContextFlyout>
                <Button Name="Element449" Tag="{Binding Index, Mode=OneTime}" Padding="0"
                        AutomationProperties.Name="{Binding Name, Mode=OneTime}">
                    <Image Width="56" Height="72" Stretch="UniformToFill" platform:AsyncImage.Path="{Binding Path, Mode=OneTime}" />
                </Button>
                <Border Visibility="{Binding IsSelected, Mode=OneTime, Converter={StaticResource BoolToVisibility}}"
                        BorderThickness="2" BorderBrush="{ThemeResource AccentFillColorDefaultBrush}" IsHitTestVisible="False" />
                <Button Name="Element451" Tag="{Binding Path, Mode=OneTime}" Content="✕" HorizontalAlignment="Right" VerticalAlignment="Top" />
            </Grid>
        </DataTemplate>
        """);

    /// <summary>
    /// Row of the batch photo picker (PhotoBatchSelection): a check box bound two-way
    /// to the selection with the thumbnail as its content, the name and the live detail line beside it.
    /// </summary>
    private static DataTemplate CreatePhotoBatchSelectionTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <StackPanel Orientation="Horizontal" Spacing="8">
                <CheckBox IsChecked="{Binding IsSelected, Mode=TwoWay}"
                          IsEnabled="{Binding CanSelect}">
                    <Image Width="56" Height="72" Stretch="UniformToFill" platform:AsyncImage.Path="{Binding ThumbnailPath, Mode=OneTime}" />
                </CheckBox>
                <StackPanel VerticalAlignment="Center">
                    <TextBlock Text="{Binding Name, Mode=OneTime}" />
                    <TextBlock Text="{Binding Detail}" />
                </StackPanel>
            </StackPanel>
        </DataTemplate>
        """);
}
