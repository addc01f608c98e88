/*
 * Shows a modal editor for one look of a director-session draft, built from the look's JSON, and
 * turns the user's edits into a sparse change set. Text and list fields get text boxes, and the
 * presentation plan gets background and framing pickers, a flat-lay checkbox and an allowlist of
 * image text. After validation, only changed fields are sent through ReviseLookAsync, and the
 * secondary button then prepares and executes a redraw of that look. For drafts whose workflow
 * version is not 2, the secondary button skips the edits and restarts full look planning instead.
 */
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Text.Json;
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using AIVideoStudio.Core.Services;
namespace AIVideoStudio.App.Pages;

public sealed partial class GarmentLibraryPage:Page
{// 先保护用户正在产生的人工调整，再明确生成当前冻结方案。
    /// <summary>
    /// The look's index and plan_revision identify the target of the edits and appear in both the
    /// dialog title and the revision call.
    /// </summary>
    async Task ReviewLookAsync(DirectorSessionDraft draft,JsonElement look){int index=look.GetProperty("index").GetInt32(),revision=look.GetProperty("plan_revision").GetInt32();
        var panel=new StackPanel{Width=500,Spacing=10};panel.Children.Add(new TextBlock{Text=draft.WorkflowVersion==2?"保存人工调整后不会再次 AI 审查。商品原图、风格图和锁定单品继续使用方案中的冻结来源。":"这是保留的旧版方案。新图片先重新完成十角色规划20分，再单独确认图片50分。",TextWrapping=Microsoft.UI.Xaml.TextWrapping.Wrap});
        var editors=new Dictionary<string,TextBox>();var names=new Dictionary<string,string>{["concept"]="搭配主题",["silhouette"]="轮廓",["palette"]="配色（每行一项）",["layers"]="层次（每行一项）",["bottom"]="下装",["shoes"]="鞋",["bag"]="包",["accessories"]="配饰",["hair_makeup"]="发妆",["body_fit_constraints"]="体型适配",["variation_reason"]="区别于其他 Look 的理由"};
        // Fields that are missing or are neither a string nor an array get no editor, so they can
        // never enter the change set. Arrays are shown one item per line, so ["black","cream"]
        // becomes two lines.
        foreach(var (key,label) in names){if(!look.TryGetProperty(key,out var value)||value.ValueKind is not (JsonValueKind.String or JsonValueKind.Array))continue;var multi=value.ValueKind==JsonValueKind.Array;var text=multi?string.Join("\n",value.EnumerateArray().Select(x=>x.ToString())):value.GetString()??"";
        var box=new TextBox{Header=label,Text=text,AcceptsReturn=multi,TextWrapping=Microsoft.UI.Xaml.TextWrapping.Wrap,MinHeight=multi?72:38,MaxLength=1000};editors[key]=box;panel.Children.Add(box);}
        var presentation=look.GetProperty("presentation_plan");
        var backgrounds=new[]{(V:"plain_studio",T:"简洁摄影棚"),(V:"clean_interior",T:"清爽室内"),(V:"simple_street",T:"简洁街景")};
        var background=new ComboBox{Header="背景",HorizontalAlignment=Microsoft.UI.Xaml.HorizontalAlignment.Stretch};
        // FindIndex returns -1 for an unknown stored value, and Math.Max turns that into the first
        // entry. An empty or missing background counts as plain_studio, so "clean_interior"
        // selects index 1 and "night_club" selects index 0.
        foreach(var item in backgrounds)background.Items.Add(item.T);background.SelectedIndex=Math.Max(0,Array.FindIndex(backgrounds,x=>x.V==(Text(presentation,"background")?.Length>0?(string?)presentation.GetProperty("background").GetString():"plain_studio")));panel.Children.Add(background);
        var framings=new[]{(V:"centered_full_body",T:"居中全身"),(V:"editorial_full_body",T:"杂志感全身构图")};
        var framing=new ComboBox{Header="构图",HorizontalAlignment=Microsoft.UI.Xaml.HorizontalAlignment.Stretch};
        foreach(var item in framings)framing.Items.Add(item.T);framing.SelectedIndex=Math.Max(0,Array.FindIndex(framings,x=>x.V==(Text(presentation,"framing")?.Length>0?(string?)presentation.GetProperty("framing").GetString():"centered_full_body")));panel.Children.Add(framing);
        var flat=new CheckBox{Content="同时展示完整平铺清单（当前商品 + 所有锁定单品）",IsChecked=presentation.GetProperty("flat_lay").GetBoolean()};panel.Children.Add(flat);
        var textAllowed=presentation.GetProperty("text_allowlist").EnumerateArray().Select(x=>x.GetString()??"");
        var texts=new TextBox{Header="允许出现在图片中的文字（每行一句，留空则禁止文字）",Text=string.Join("\n",textAllowed),AcceptsReturn=true,TextWrapping=Microsoft.UI.Xaml.TextWrapping.Wrap,MinHeight=72,MaxLength=320};
        panel.Children.Add(texts);
        var scroll=new ScrollViewer{Content=panel,MaxHeight=530,VerticalScrollBarVisibility=ScrollBarVisibility.Auto};
        var dialog=new ContentDialog{Title=$"编辑 Look {index} · 第 {revision} 版",Content=scroll,CloseButtonText="返回方案",PrimaryButtonText="保存修改",SecondaryButtonText=draft.WorkflowVersion==2?"生成这张 · 50分":"重新规划这套 · 20分",DefaultButton=ContentDialogButton.None,XamlRoot=XamlRoot};
        // Closing the dialog any other way discards every edit.
        var result=await dialog.ShowAsync();if(result is not (ContentDialogResult.Primary or ContentDialogResult.Secondary)){return;}
        // For legacy drafts the secondary button ignores the edits and restarts planning from the
        // draft's style, sources and model reference.
        CheckIdentity();if(result==ContentDialogResult.Secondary&&draft.WorkflowVersion!=2){await StartFullLookPlanAsync(draft.Style,1,draft.Sources,draft.ModelReference);return;}
        var changes=new Dictionary<string,object?>();
        foreach(var (key,box) in editors){var oldValue=look.GetProperty(key);object? value;
            // List fields are split on line breaks, trimmed, and stripped of blank lines. A count
            // outside 1 to 12 aborts the whole save with a warning, so no partial change is sent.
            if(oldValue.ValueKind==JsonValueKind.Array){var items=box.Text.Split(new[]{'\r','\n'},StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries);if(items.Length<1||items.Length>12){Message($"{names[key]}需要1至12项。",InfoBarSeverity.Warning);return;}
                // String fields must not be blank, and unchanged fields are skipped so the change
                // set holds only real edits.
                value=items;if(oldValue.EnumerateArray().Select(x=>x.ToString()).SequenceEqual(items))continue;}else{value=box.Text.Trim();if(string.IsNullOrWhiteSpace((string)value)){Message($"{names[key]}不能为空。",InfoBarSeverity.Warning);return;}if(oldValue.GetString()==(string)value)continue;}
            changes[key]=value;}
        var texts2=texts.Text.Split(new[]{'\r','\n'},StringSplitOptions.RemoveEmptyEntries|StringSplitOptions.TrimEntries);
        // Image text allows at most four distinct lines of up to 80 characters each. An empty box
        // gives an empty allowlist.
        if(texts2.Length>4||texts2.Any(x=>x.Length>80)||texts2.Distinct().Count()!=texts2.Length){Message("图片文字最多4句、每句80字，且不能重复。",InfoBarSeverity.Warning);return;}
        // Display items start with the draft's garment, followed by the item_id of each locked
        // item. They are sent only when flat lay is on.
        var changedLockedItems=new List<string>{draft.Garment};if(look.TryGetProperty("locked_items",out var locked)&&locked.ValueKind==JsonValueKind.Array)changedLockedItems.AddRange(locked.EnumerateArray().Select(x=>Text(x,"item_id")));
        var oldFlat=flat.IsChecked==true;var oldAllowed=presentation.GetProperty("text_allowlist").EnumerateArray().Select(x=>x.GetString()??"");
        if(background.SelectedIndex<0||framing.SelectedIndex<0){Message("请选择背景和构图。",InfoBarSeverity.Warning);return;}
        var newBackground=backgrounds[background.SelectedIndex].V;var newFraming=framings[framing.SelectedIndex].V;var newFlat=flat.IsChecked==true;
        // The presentation plan is replaced as a whole when any of its four settings differs. A
        // missing background or framing is compared against the same defaults used for
        // preselection.
        if(oldFlat!=presentation.GetProperty("flat_lay").GetBoolean()||!oldAllowed.SequenceEqual(texts2)||
            newBackground!=(Text(presentation,"background")?.Length>0?Text(presentation,"background"):"plain_studio")||
            newFraming!=(Text(presentation,"framing")?.Length>0?Text(presentation,"framing"):"centered_full_body"))
            changes["presentation_plan"]=new{plan_revision=1,locked=true,background=newBackground,framing=newFraming,flat_lay=newFlat,display_items=newFlat?changedLockedItems.ToArray():Array.Empty<string>(),text_allowlist=texts2};
        // ready is cleared first so the redraw goes ahead only if the revision run sets it again.
        // The primary button stops after saving.
        ready=false;await RunAsync(()=>ReviseLookAsync(index,changes,revision),true);if(!ready||result!=ContentDialogResult.Secondary)return;
        // submission is cleared so a value left from an earlier run is not executed when
        // PrepareRedrawAsync produces none.
        submission=null;await RunAsync(()=>PrepareRedrawAsync(index),true);if(submission is{} nextSubmission)await RunSubmissionAsync(()=>ExecuteConfirmedAsync(nextSubmission));
    }
}
