using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace AIVideoStudio.App.Pages;

public sealed partial class BatchPage : Page
{
    /// <summary>
    /// XamlReader.Load needs the default presentation namespace declared on the root element, and
    /// the platform prefix maps the AsyncImage attached property, so every template string includes
    /// these.
    /// </summary>
    private const string TemplateNamespaces =
        "xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" " +
        "xmlns:platform=\"using:AIVideoStudio.App.Platform\"";

    // Row of an image/video pair: ordinal, source image and, when present, the generated video.
    private static DataTemplate CreatePairRowTemplate()
    {
        // Both the video panel and the placeholder TextBlock sit in column 2. HasVideo shows
        // exactly one of them, because the placeholder uses the Invert converter parameter. The
        // BoolToVisibility resource must be resolvable by that key when the template loads.
        return LoadTemplate(
            "<DataTemplate " + TemplateNamespaces + ">" +
            "  <Grid>" +
            "    <Grid.ColumnDefinitions>" +
            "      <ColumnDefinition Width=\"Auto\"/>" +
            "      <ColumnDefinition Width=\"*\"/>" +
            "      <ColumnDefinition Width=\"*\"/>" +
            "    </Grid.ColumnDefinitions>" +
            "    <TextBlock Grid.Column=\"0\" Text=\"{Binding Ordinal}\"/>" +
            "    <StackPanel Grid.Column=\"1\" ToolTipService.ToolTip=\"{Binding ImagePath}\">" +
            "      <Image platform:AsyncImage.Path=\"{Binding ImagePath}\"/>" +
            "      <TextBlock Text=\"{Binding ImageName}\"/>" +
            "    </StackPanel>" +
            "    <StackPanel Grid.Column=\"2\" ToolTipService.ToolTip=\"{Binding VideoPath}\"" +
            "                Visibility=\"{Binding HasVideo, Converter={StaticResource BoolToVisibility}}\">" +
            "      <TextBlock Text=\"{Binding VideoName}\"/>" +
            "      <Image platform:AsyncImage.Path=\"{Binding VideoPath}\"/>" +
            "    </StackPanel>" +
            "    <TextBlock Grid.Column=\"2\"" +
            "               Visibility=\"{Binding HasVideo, Converter={StaticResource BoolToVisibility}, ConverterParameter=Invert}\"/>" +
            "  </Grid>" +
            "</DataTemplate>");
    }

#if false // second copy: the page's image strips use CreateLocalImageThumbnailTemplate (below) and LocalImageItemTemplate (.ThumbnailTemplates.cs)
    // Local image tile: a border tagged with the file path and the file name below it.
    private static DataTemplate CreateLocalImageTemplate()
    {
        // The Border has no child here; its Tag carries the path for code that looks it up.
        return LoadTemplate(
            "<DataTemplate " + TemplateNamespaces + ">" +
            "  <StackPanel>" +
            "    <Border Tag=\"{Binding Path}\"/>" +
            "    <TextBlock Text=\"{Binding FileName}\" ToolTipService.ToolTip=\"{Binding Path}\"/>" +
            "  </StackPanel>" +
            "</DataTemplate>");
    }
#endif

    // Local image tile with a thumbnail preview.
    private static DataTemplate CreateLocalImageThumbnailTemplate()
    {
        // Same layout as the plain tile, but the Border hosts the thumbnail.
        return LoadTemplate(
            "<DataTemplate " + TemplateNamespaces + ">" +
            "  <StackPanel>" +
            "    <Border Tag=\"{Binding Path}\">" +
            "      <Image platform:AsyncImage.Path=\"{Binding Path}\"/>" +
            "    </Border>" +
            "    <TextBlock Text=\"{Binding FileName}\" ToolTipService.ToolTip=\"{Binding Path}\"/>" +
            "  </StackPanel>" +
            "</DataTemplate>");
    }

    private static DataTemplate LoadTemplate(string xaml)
    {
        // Malformed XAML makes Load throw, and a root other than DataTemplate makes the cast
        // throw.
        return (DataTemplate)XamlReader.Load(xaml);
    }
}
