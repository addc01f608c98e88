using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;

namespace AIVideoStudio.App.Pages;

// The item templates of the photo, video, LIVE, product-video and batch lists that ComposerPage.17 and .TileTemplates lack.
// An element its Connect or x:Bind part takes is named "Element" and its connection id.
public sealed partial class ComposerPage
{
    /// <summary>
    /// A photo background (LocalImageItem): its thumbnail opens it, its ✕ removes it; the trailing add
    /// placeholder shows only the add button.
    /// </summary>
    private static DataTemplate CreatePhotoBackgroundTileTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Grid>
                <Button Name="Element74" Tag="{Binding}" Padding="0"
                        Visibility="{Binding IsAddPlaceholder, Converter={StaticResource BoolToVisibility}, ConverterParameter=Invert}">
                    <Image Width="56" Height="56" Stretch="UniformToFill" platform:AsyncImage.Path="{Binding PreviewPath}" />
                </Button>
                <Button Name="Element75" Tag="{Binding}" Content="✕" HorizontalAlignment="Right" VerticalAlignment="Top"
                        Visibility="{Binding IsAddPlaceholder, Converter={StaticResource BoolToVisibility}, ConverterParameter=Invert}" />
                <Button Name="Element76" Content="+" Width="56" Height="56"
                        Visibility="{Binding IsAddPlaceholder, Converter={StaticResource BoolToVisibility}}" />
            </Grid>
        </DataTemplate>
        """);

    /// <summary>A background plate of the chosen style (its path): the thumbnail opens it.</summary>
    private static DataTemplate CreateStyleBackgroundTileTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Button Name="Element81" Tag="{Binding}" Padding="0">
                <Image Width="56" Height="56" Stretch="UniformToFill" platform:AsyncImage.Path="{Binding}" />
            </Button>
        </DataTemplate>
        """);

    /// <summary>A product image of the photo shoot (LocalImageItem): double-tap to open it, a remove button.</summary>
    private static DataTemplate CreatePhotoProductImageTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Grid Name="Element195" Tag="{Binding}" Width="72" Height="72" Background="Transparent">
                <Image platform:AsyncImage.Path="{Binding PreviewPath}" Stretch="UniformToFill" />
                <Button Name="Element196" Tag="{Binding}" Content="✕" HorizontalAlignment="Right" VerticalAlignment="Top" />
            </Grid>
        </DataTemplate>
        """);

    /// <summary>A LIVE reference photo (LiveVideoReference): select it, or remove it.</summary>
    private static DataTemplate CreateLiveVideoReferenceTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Grid>
                <Button Name="Element325" Tag="{Binding}">
                    <Image Width="72" Height="96" platform:AsyncImage.Path="{Binding Path}" />
                </Button>
                <Button Name="Element327" Tag="{Binding}" Content="✕" HorizontalAlignment="Right" VerticalAlignment="Top" />
            </Grid>
        </DataTemplate>
        """);

    /// <summary>A script draft (ProductVideoScriptCard): its title, view it, choose it.</summary>
    private static DataTemplate CreateProductVideoScriptTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
            <StackPanel Orientation="Horizontal" Spacing="8">
                <TextBlock Text="{Binding Title}" VerticalAlignment="Center" />
                <Button Name="Element357" Tag="{Binding}" Content="查看" />
                <Button Name="Element358" Tag="{Binding}" Content="选中" />
            </StackPanel>
        </DataTemplate>
        """);

    /// <summary>A storyboard frame (ProductVideoStoryboardSlot), filled by its x:Bind part (obj365).</summary>
    private static DataTemplate CreateStoryboardSlotTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
            <StackPanel Name="Element365" Spacing="4">
                <Border Name="Element366" Width="120" Height="160" Background="Transparent">
                    <Grid>
                        <Image Name="Element371" Stretch="UniformToFill" />
                        <StackPanel Name="Element372" VerticalAlignment="Center">
                            <TextBlock Name="Element374" HorizontalAlignment="Center" />
                            <TextBlock Name="Element375" HorizontalAlignment="Center" TextWrapping="Wrap" />
                        </StackPanel>
                        <ProgressRing Name="Element373" />
                    </Grid>
                </Border>
                <Border Name="Element368">
                    <StackPanel Orientation="Horizontal" Spacing="4">
                        <Button Name="Element369" Content="重新生成" />
                        <Button Name="Element370" Content="删除" />
                    </StackPanel>
                </Border>
                <TextBlock Name="Element367" TextWrapping="Wrap" Width="120" />
            </StackPanel>
        </DataTemplate>
        """);

    /// <summary>A reference video of the compilation list (ReferenceVideoItem), filled by its x:Bind part (obj397).</summary>
    private static DataTemplate CreateReferenceVideoTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
            <Grid Name="Element397" Width="120">
                <Button Name="Element398" Padding="0" HorizontalAlignment="Stretch">
                    <Grid>
                        <Image Name="Element406" Stretch="UniformToFill" />
                        <FontIcon Name="Element401" Glyph="&#xE714;" />
                    </Grid>
                </Button>
                <Border Name="Element399" BorderThickness="2" BorderBrush="{ThemeResource AccentFillColorDefaultBrush}" IsHitTestVisible="False" />
                <Button Name="Element400" Content="✕" HorizontalAlignment="Right" VerticalAlignment="Top" />
                <Border Name="Element402" VerticalAlignment="Top" HorizontalAlignment="Left" IsHitTestVisible="False">
                    <TextBlock Name="Element403" />
                </Border>
                <TextBlock Name="Element404" VerticalAlignment="Bottom" HorizontalAlignment="Right" IsHitTestVisible="False" />
                <TextBlock Name="Element405" VerticalAlignment="Bottom" HorizontalAlignment="Left" IsHitTestVisible="False" />
            </Grid>
        </DataTemplate>
        """);

    /// <summary>A product-video material file (its path): the name and a remove button carrying the path.</summary>
    private static DataTemplate CreateProductVideoMaterialTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
            <Grid>
                <TextBlock Text="{Binding}" TextTrimming="CharacterEllipsis" VerticalAlignment="Center" />
                <Button Name="Element488" Tag="{Binding}" Content="✕" HorizontalAlignment="Right" />
            </Grid>
        </DataTemplate>
        """);

    /// <summary>A product-video product image (its path): double-tap to preview, a remove button.</summary>
    private static DataTemplate CreateProductVideoImageTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Grid Name="Element502" Tag="{Binding}" Width="96" Height="96" Background="Transparent">
                <Image platform:AsyncImage.Path="{Binding}" Stretch="UniformToFill" />
                <Button Name="Element503" Tag="{Binding}" Content="✕" HorizontalAlignment="Right" VerticalAlignment="Top" />
            </Grid>
        </DataTemplate>
        """);

    /// <summary>
    /// An outfit set of the video batch (PhotoBatchSelection): picked or not, its state and reference
    /// video (played in the row, or previewed larger), pick or clear that video, move the set up or down.
    /// </summary>
    private static DataTemplate CreateVideoBatchItemTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
            <Grid>
                <StackPanel>
                    <CheckBox IsChecked="{Binding IsSelected, Mode=TwoWay}" IsEnabled="{Binding CanSelect}" Content="{Binding Name}" />
                    <TextBlock Text="{Binding Detail}" />
                    <TextBlock Text="{Binding ReferenceVideoPath}" TextTrimming="CharacterEllipsis" />
                    <MediaPlayerElement Name="ReferencePlayer" Tag="{Binding}" AutoPlay="False" Height="96" HorizontalAlignment="Left" />
                </StackPanel>
                <StackPanel Orientation="Horizontal" Spacing="4" HorizontalAlignment="Right" VerticalAlignment="Top">
                    <Button Name="PreviewButton" Tag="{Binding}" Content="播放" />
                    <Button Name="PreviewReferenceButton" Tag="{Binding}" Content="预览" />
                    <Button Name="PickReferenceButton" Tag="{Binding}" Content="参考视频" />
                    <Button Name="ClearReferenceButton" Tag="{Binding}" Content="清除" />
                    <Button Name="MoveUpButton" Tag="{Binding}" Content="↑" />
                    <Button Name="MoveDownButton" Tag="{Binding}" Content="↓" />
                </StackPanel>
            </Grid>
        </DataTemplate>
        """);

    /// <summary>A reference video every picked set shares (its path): move it up or down, remove it.</summary>
    private static DataTemplate CreateVideoBatchVideoTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
            <Grid>
                <TextBlock Text="{Binding}" TextTrimming="CharacterEllipsis" VerticalAlignment="Center" />
                <StackPanel Orientation="Horizontal" Spacing="4" HorizontalAlignment="Right">
                    <Button Name="MoveUpButton" Tag="{Binding}" Content="↑" />
                    <Button Name="MoveDownButton" Tag="{Binding}" Content="↓" />
                    <Button Name="RemoveButton" Tag="{Binding}" Content="✕" />
                </StackPanel>
            </Grid>
        </DataTemplate>
        """);

    /// <summary>An outfit image of a group or compilation video (VideoSourceTile), in order: its picture and name.</summary>
    private static DataTemplate CreateVideoIdentitySourceTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <StackPanel Orientation="Horizontal" Spacing="8">
                <Image Width="40" Height="52" Stretch="UniformToFill" platform:AsyncImage.Path="{Binding Path}" />
                <TextBlock Text="{Binding Name}" TextTrimming="CharacterEllipsis" VerticalAlignment="Center" />
            </StackPanel>
        </DataTemplate>
        """);

    /// <summary>A line of text (a string): a planned storyboard caption, a shot of the chosen script.</summary>
    private static DataTemplate CreateTextLineTemplate() => (DataTemplate)XamlReader.Load("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
            <TextBlock Text="{Binding}" TextWrapping="Wrap" />
        </DataTemplate>
        """);
}
