/*
 * Builds three shared item templates for the studio lists (style tiles, material tiles and task
 * chips) by parsing inline XAML once into static DataTemplate properties, each through
 * LoadItemTemplate. Static initializers run in textual order when the type is initialized, so all
 * three parse together, and every list that uses one template shares that single instance. The
 * style and material templates put the whole bound item in each button's Tag with a one-time
 * binding, load images through the platform AsyncImage.Path attached property, and map bool flags
 * to visibility with the BoolToVisibility resource. The task chip template declares no bindings of
 * its own.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;

namespace AIVideoStudio.App.Pages;

public sealed partial class StudioPage
{
    #region ==================== 列表项模板 ====================

    /// <summary>风格卡片：名称、简介、缩略图、生成中遮罩与选中框。</summary>
    private static DataTemplate StyleTileTemplate { get; } = LoadItemTemplate("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Button Tag="{Binding Mode=OneTime}">
                <Grid>
                    <StackPanel>
                        <TextBlock Text="{Binding Name, Mode=OneTime}" />
                        <TextBlock Text="{Binding Summary, Mode=OneTime}" />
                    </StackPanel>
                    <Image platform:AsyncImage.Path="{Binding ThumbnailPath}" />
                    <Border Visibility="{Binding IsBusy, Converter={StaticResource BoolToVisibility}}" />
                    <Border Visibility="{Binding IsSelected, Converter={StaticResource BoolToVisibility}}" />
                    <ProgressRing IsActive="{Binding IsBusy}"
                                  Visibility="{Binding IsBusy, Converter={StaticResource BoolToVisibility}}" />
                    <Border Visibility="{Binding IsSelected, Converter={StaticResource BoolToVisibility}}" />
                </Grid>
            </Button>
        </DataTemplate>
        """);

    /// <summary>素材卡片：选中标记、图片预览、添加图标与标签。</summary>
    private static DataTemplate MaterialTileTemplate { get; } = LoadItemTemplate("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
                      xmlns:platform="using:AIVideoStudio.App.Platform">
            <Grid>
                <Button Tag="{Binding Mode=OneTime}">
                    <Border Visibility="{Binding IsActive, Converter={StaticResource BoolToVisibility}}" />
                </Button>
                <Button Tag="{Binding Mode=OneTime}"
                        Visibility="{Binding HasImage, Converter={StaticResource BoolToVisibility}}">
                    <Image platform:AsyncImage.Path="{Binding Path}" />
                </Button>
                <FontIcon Visibility="{Binding IsAdd, Converter={StaticResource BoolToVisibility}}" />
                <Border Visibility="{Binding HasImage, Converter={StaticResource BoolToVisibility}}">
                    <TextBlock Text="{Binding Label, Mode=OneTime}" />
                </Border>
            </Grid>
        </DataTemplate>
        """);

    /// <summary>任务标签：状态圆点与三行文字。</summary>
    private static DataTemplate TaskChipTemplate { get; } = LoadItemTemplate("""
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
            <Button>
                <StackPanel Orientation="Horizontal">
                    <Ellipse />
                    <TextBlock />
                    <TextBlock />
                    <TextBlock />
                </StackPanel>
            </Button>
        </DataTemplate>
        """);

    /// <summary>
    /// Parses a self-contained XAML string into a template. The root element must declare the
    /// default presentation namespace, and the platform prefix must be mapped wherever AsyncImage
    /// is used. Because the callers are static initializers, a parse error here surfaces as a
    /// TypeInitializationException on the first use of StudioPage's static members.
    /// </summary>
    private static DataTemplate LoadItemTemplate(string xaml)
    {
        // The cast throws InvalidCastException if the XAML root is anything other than
        // DataTemplate.
        return (DataTemplate)XamlReader.Load(xaml);
    }

    #endregion
}
