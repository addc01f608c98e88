/*
 * Two dialogs for the print-center page. One lists existing print-generation jobs, so the user can
 * use a finished result or wait on an unfinished one instead of regenerating. The other lists
 * blank-garment and color recommendations for the current design and applies the chosen one to the
 * page's editing state. Both read JSON returned by Api and end by redrawing through Render.
 */
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.IO.Pipes;
using System.Net.Http.Json;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Security.Cryptography;
using Microsoft.UI.Input;
namespace AIVideoStudio.App.Pages
{
	public sealed partial class PrintCenterPage : Page
	{
		private async Task Hint()
		{
			var stack = Stack(Label("只查询或续查原任务，不会自动重新生成。", 14));
			var jobs = await Api("jobs");
			// When the job list shows the remembered pending job as succeeded or failed, the
			// pending marker and its request are cleared, so the confirm button further down is
			// not offered for it.
			if (_pendingJob != null && A(jobs, "items").Any(j => S(j, "id") == _pendingJob && (S(j, "status") == "succeeded" || S(j, "status") == "failed"))) { _pendingJob = null; _pendingRequest = ""; }
			foreach (var j in A(jobs, "items"))
			{
				stack.Children.Add(Label(S(j.TryField("request"), "name") + " · " + S(j, "status"), 14));
				if (S(j, "error").Length > 0) stack.Children.Add(Label(S(j, "error"), 14));
				// A result whose status is "trashed" disables the button, since the print must be
				// restored elsewhere first.
				var removed = S(j.TryField("result"), "status") == "trashed";
				var b = new Button { Content = removed ? "印花已在回收站，请从素材管理恢复" : S(j, "status") == "succeeded" ? "使用此印花" : "查询原任务", IsEnabled = !removed };
				stack.Children.Add(b);
				b.Click += async (_, _) =>
				{
					// Both branches save the two prompt texts and call RememberEdit before
					// ApplyResult. A succeeded job is applied from the listed data; any other job
					// is first awaited through WaitJob by its id.
					if (S(j, "status") == "succeeded"){ _prompts[0] = _promptBox.Text; _prompts[1] = _namesPrompt?.Text ?? ""; RememberEdit(); ApplyResult(j); }
					else { var x = await WaitJob(S(j, "id")); _prompts[0] = _promptBox.Text; _prompts[1] = _namesPrompt?.Text ?? ""; RememberEdit(); ApplyResult(x); }
				};
			}
			if (A(jobs, "items").Length == 0) stack.Children.Add(Label("暂无生成任务。", 14));
			// The confirm button only appears when a pending job with a non-empty request is
			// missing from the list. It fetches that job by id and applies it.
			if (_pendingJob != null && _pendingRequest.Length > 0 && !A(jobs, "items").Any(j => S(j, "id") == _pendingJob))
			{
				var retry = new Button { Content = "确认上次提交状态（相同任务号）" };
				stack.Children.Add(retry);
				retry.Click += async (_, _) => { if (_pendingJob != null) ApplyResult(await Api("jobs/" + _pendingJob)); };
			}
			// The scroll height is the window height minus 250, but never below 220: a 700-high
			// root gives 450, and a 400-high root gives 220.
			ContentDialog dialog2 = new ContentDialog { Title = "已有印花生成任务", Content = new ScrollViewer { Content = stack, MaxHeight = Math.Max(220, (XamlRoot?.Size.Height ?? 700) - 250) }, XamlRoot = XamlRoot, CloseButtonText = "返回开发", RequestedTheme = ElementTheme.Dark };
			await dialog2.ShowAsync();
			// The page reloads and redraws after the dialog closes, however it was closed.
			await Reload();
			Render();
		}

		private async Task Recommend()
		{
			var data = await Api("recommendations", new Dictionary<string,string>{{"design_id",S(_design,"id")},{"style_name",S(P(_design),"name")+" "+_styleName}});
			var stack = new StackPanel { Spacing = 12 };
			stack.Children.Add(Quiet("原 YEP 规则综合版型、底色、工艺和近期使用情况推荐。", 12));
			// The default JsonElement has ValueKind Undefined, so nothing is applied unless a
			// radio button was checked.
			var selected = default(JsonElement);
			foreach (var r in A(data, "recommendations")){
				var item = r;
				var radio = new RadioButton { Content = Row(
					(Photo(S(item, "file_id"), 90), 0.6),
					(Stack(Label(S(item, "name") + " / " + S(item, "color"), 14), Quiet(string.Join("；", A(item, "reasons").Select(x => x.ToString())), 12), Quiet(S(item, "width_cm") + " cm · " + (S(item, "process") == "dark" ? "深色白墨" : "浅色直喷"), 12)), 1.4))
				};
				radio.Checked += (_, _) => selected = item;
				stack.Children.Add(radio);
			}
			if (A(data, "recommendations").Length == 0) stack.Children.Add(Label("暂无标定合格的可用胚衫，请先完善胚衫资料。", 14));
			// Here the primary button cancels and the secondary button applies.
			if (await new ContentDialog{Title="自动配色与胚衫推荐",Content=new ScrollViewer{Content=stack,MaxHeight=480},XamlRoot=XamlRoot,PrimaryButtonText="取消",SecondaryButtonText="应用所选推荐",RequestedTheme=ElementTheme.Dark}.ShowAsync()==ContentDialogResult.Secondary&&selected.ValueKind==JsonValueKind.Object){
				// Applying a recommendation resets the editing state. Colors are rebuilt from the
				// recommended color string, the preview uses the first color or an empty string,
				// faces and style are cleared, and the center is set to 0 before SaveFace and
				// Render.
				_blank=_blanks.First(b=>S(b,"id")==S(selected,"blank_id"));_colors.Clear();foreach(var color in BlankImportWorkflow.Colors(S(selected,"color")))_colors.Add(color);_previewColor=_colors.FirstOrDefault()??"";_faces.Clear();
				// double.Parse uses the invariant culture, so a decimal point in width_cm or
				// offset_cm does not depend on the system locale.
				_width=double.Parse(S(selected,"width_cm"),System.Globalization.CultureInfo.InvariantCulture);_offset=double.Parse(S(selected,"offset_cm"),System.Globalization.CultureInfo.InvariantCulture);_center=0;_process=S(selected,"process");_style=default;SaveFace();Render();
			}
		}
	}
	/// <summary>
	/// TryField returns a default element when the value is not an object or lacks the key. This
	/// lets chained lookups such as "request" then "name" skip missing fields without throwing.
	/// </summary>
	internal static class PrintJsonExtensions
	{ internal static JsonElement TryField(this JsonElement element, string key) => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out var value) ? value : default; }
}
