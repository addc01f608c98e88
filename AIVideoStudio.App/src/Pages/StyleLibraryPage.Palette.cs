using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages;

public sealed partial class StyleLibraryPage : Page
{
    // The colours the V5 overview draws as swatches: a name, the words that mention it in the
    // analysis text, and its RGB.
    static readonly (string Name, string[] Aliases, uint Rgb)[] V5PaletteColors =
    [
        ("黑色", ["黑色"], 0x1C1C1C),
        ("白色", ["白色"], 0xF5F5F2),
        ("米白", ["米白", "米色", "奶油色"], 0xEFE6D2),
        ("灰色", ["灰色"], 0x8C8C8C),
        ("红色", ["红色"], 0xC62828),
        ("酒红", ["酒红"], 0x7B1E2B),
        ("粉色", ["粉色"], 0xF2A7B8),
        ("橙色", ["橙色"], 0xEF7D22),
        ("黄色", ["黄色"], 0xF2C230),
        ("卡其", ["卡其"], 0xC3A86B),
        ("棕色", ["棕色", "咖啡色", "驼色"], 0x7A5640),
        ("绿色", ["绿色"], 0x3C8D4F),
        ("蓝色", ["蓝色"], 0x2F5FA7),
        ("藏青", ["藏青", "海军蓝"], 0x1F2A44),
        ("紫色", ["紫色"], 0x7E57C2),
    ];
}
