/*
 * Builds the card item template for the history list by parsing a XAML string at runtime rather
 * than declaring it in page markup. The card is a two-column grid. The left column stacks three
 * rows: a header with a check box, cost and status tag; a progress area; and a title, summary and
 * metadata line. The right column holds a 160×90 thumbnail spanning all three rows.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace AIVideoStudio.App.Pages;

public sealed partial class HistoryPage : Page
{
    /// <summary>
    /// 输出中心卡片条目模板（数据为 HistoryEntry）：勾选框双向绑定 IsChecked，
    /// 状态标签背景/前景经 StatusTone 转换器（前景传参 "fg"），进度条与视频角标经 BoolToVisibility 控制显示。
    /// </summary>
    private static DataTemplate CreateHistoryEntryTemplate()
    {
        // XamlReader.Load parses the markup, and each call returns a new template object. The cast
        // throws if the root element is not a DataTemplate. The converter keys StatusTone and
        // BoolToVisibility are not defined inside the string, so they must be found through
        // resource lookup outside it.
        return (DataTemplate)XamlReader.Load(HistoryEntryTemplateXaml);
    }

    /// <summary>
    /// The root declares the default and x namespaces because markup loaded through XamlReader.Load
    /// must carry its own namespace declarations. The progress bar runs from 0 to 100, so Progress
    /// is read as a percentage: a value of 45 fills 45% of the bar, unless Indeterminate is true.
    /// KindText appears twice: once in the metadata row and once on the semi-transparent badge over
    /// the thumbnail. The badge is shown only when IsVideo is true. Title is cut with an ellipsis
    /// on one line, while Summary wraps to at most three lines.
    /// </summary>
    private const string HistoryEntryTemplateXaml = """
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                      xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
            <Grid Padding="12" ColumnSpacing="12" RowSpacing="6">
                <Grid.ColumnDefinitions>
                    <ColumnDefinition Width="*" />
                    <ColumnDefinition Width="Auto" />
                </Grid.ColumnDefinitions>
                <Grid.RowDefinitions>
                    <RowDefinition Height="Auto" />
                    <RowDefinition Height="Auto" />
                    <RowDefinition Height="Auto" />
                </Grid.RowDefinitions>

                <StackPanel Grid.Row="0" Grid.Column="0" Orientation="Horizontal" Spacing="8">
                    <CheckBox MinWidth="0"
                              VerticalAlignment="Center"
                              IsChecked="{Binding IsChecked, Mode=TwoWay}" />
                    <TextBlock VerticalAlignment="Center"
                               Opacity="0.7"
                               Text="{Binding Cost}" />
                    <Border Padding="6,1"
                            VerticalAlignment="Center"
                            CornerRadius="4"
                            Background="{Binding Tone, Converter={StaticResource StatusTone}}">
                        <TextBlock FontSize="12"
                                   Text="{Binding Status}"
                                   Foreground="{Binding Tone, Converter={StaticResource StatusTone}, ConverterParameter=fg}" />
                    </Border>
                </StackPanel>

                <StackPanel Grid.Row="1" Grid.Column="0" Spacing="2">
                    <ProgressBar Minimum="0"
                                 Maximum="100"
                                 Value="{Binding Progress}"
                                 IsIndeterminate="{Binding Indeterminate}"
                                 Visibility="{Binding ShowProgress, Converter={StaticResource BoolToVisibility}}" />
                    <TextBlock FontSize="12"
                               Opacity="0.7"
                               Text="{Binding ProgressText}" />
                </StackPanel>

                <StackPanel Grid.Row="2" Grid.Column="0" Spacing="4">
                    <TextBlock FontWeight="SemiBold"
                               TextTrimming="CharacterEllipsis"
                               Text="{Binding Title}" />
                    <TextBlock TextWrapping="Wrap"
                               MaxLines="3"
                               Opacity="0.8"
                               Text="{Binding Summary}" />
                    <StackPanel Orientation="Horizontal" Spacing="12">
                        <TextBlock FontSize="12" Opacity="0.6" Text="{Binding SourceText}" />
                        <TextBlock FontSize="12" Opacity="0.6" Text="{Binding StorageText}" />
                        <TextBlock FontSize="12" Opacity="0.6" Text="{Binding KindText}" />
                    </StackPanel>
                </StackPanel>

                <Grid Grid.Row="0" Grid.RowSpan="3" Grid.Column="1"
                      Width="160" Height="90"
                      CornerRadius="6"
                      VerticalAlignment="Top">
                    <Image Stretch="UniformToFill"
                           Source="{Binding Thumbnail}" />
                    <Border Margin="6"
                            Padding="6,1"
                            HorizontalAlignment="Left"
                            VerticalAlignment="Bottom"
                            CornerRadius="4"
                            Background="#99000000"
                            Visibility="{Binding IsVideo, Converter={StaticResource BoolToVisibility}}">
                        <TextBlock FontSize="11"
                                   Foreground="White"
                                   Text="{Binding KindText}" />
                    </Border>
                </Grid>
            </Grid>
        </DataTemplate>
        """;
}
