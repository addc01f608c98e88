using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using AIVideoStudio.Core.Models;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace AIVideoStudio.App.Pages;

public sealed partial class ComposerPage:Page
{
    private sealed partial class WorkflowDialogScope
    {
#if false // second copy: the remake settings that are built are the workflow dialog (VideoWorkflowSession) ShowVideoWorkflowAsync opens
        internal int PriceCent(string key)
        {
            // An absent or non-integer price throws, and that message reaches the user, so no paid
            // request is sent with a guessed price.
            if(!WorkflowJsonNumbers.TryGetInt32Safe(
                WorkflowField(Quote(),key),out var value))
                throw new InvalidOperationException(
                    "费用尚未加载，请刷新后再试。");
            return value;
        }
#endif

        internal string SelectedVoiceId()
        {
            if(voices.SelectedItem is not ComboBoxItem{Tag:JsonElement voice})
                return "";
            return WorkflowText(voice,"voiceId");
        }

        internal bool CurrentWorkflowMatches()
        {
            // The page inputs must still produce the signature captured at open time, and an
            // existing workflow must have been created from that same signature; a workflow with
            // no id only needs the first check.
            return MaterialSignature()==inputSignature
                && (WorkflowId().Length==0
                    || WorkflowText(WorkflowField(current,"constraints"),
                        "clientInputSignature")==inputSignature);
        }

        internal bool CurrentAudioReady()
        {
            return VideoWorkflowSpeech.Ready(current,editor.Text,
                SelectedVoiceId()) && CurrentWorkflowMatches();
        }

        internal bool NarrationUnsaved()
        {
            // Narration counts as unsaved only after a recommendation is selected; before that the
            // editor has no stored text to differ from.
            return WorkflowText(current,"selectedRecommendationId").Length>0
                && editor.Text!=WorkflowText(
                    WorkflowField(current,"narration"),"text");
        }

        internal VideoWorkflowRecommendationEdit EditFor(
            VideoWorkflowChoice choice)
        {
            if(!recommendationEdits.TryGetValue(choice.Id,out var edit))
                return new VideoWorkflowRecommendationEdit(choice.Id,
                    choice.Title,choice.Summary,choice.Scene,choice.Action,
                    choice.Script);
            return edit;
        }

        internal VideoWorkflowRecommendationEdit? SelectedEdit()
        {
            return recommendationEdits.GetValueOrDefault(
                WorkflowText(current,"selectedRecommendationId"));
        }

        internal string ConfirmationSignature()
        {
            if(!CurrentAudioReady())
                return "";
            // Joins workflow id, state revision and video price, e.g. "w1|7|1200"; any change to
            // one of them invalidates a previous confirmation.
            return WorkflowId()+"|"+WorkflowText(current,"revision")
                +"|"+WorkflowText(Quote(),"videoCent");
        }

        internal void RefreshValues()
        {
            if(lifetime.IsCancellationRequested) return;
            var hasChoice=WorkflowText(current,"selectedRecommendationId")
                .Length>0;
            var videoState=WorkflowText(WorkflowField(current,"video"),"state");
            var editable=videoState=="" || videoState=="not_started";
            var ready=CurrentAudioReady();
            // When the workflow id, revision, video price or audio readiness changes, the earlier
            // price confirmation no longer applies and is cleared; an empty signature means audio
            // is not ready.
            if(confirmationKey!=ConfirmationSignature())
            {
                confirmationKey=ConfirmationSignature();
                confirm.IsChecked=false;
            }
            // Analysis with a custom theme needs backend support for recommendation editing; an
            // empty theme always falls back to automatic recommendations.
            analyze.IsEnabled=available && !busy && !uncertain
                && (theme.Text.Trim().Length==0 || recommendationEditing)
                && (WorkflowId().Length==0
                    || VideoWorkflowPresentation.CanRetryAnalysis(current)
                    || WorkflowText(current,"state")=="draft")
                && CurrentWorkflowMatches()
                && File.Exists(page.ViewModel.Video.Path)
                && WorkflowField(Quote(),"analysisCent").ValueKind
                    ==JsonValueKind.Number;
            // The analyze button hides once recommendations exist or one is chosen, so paid
            // analysis is not offered again for the same draft.
            analyze.Visibility=!hasChoice
                && WorkflowField(current,"recommendations").ValueKind
                    !=JsonValueKind.Array
                ? Visibility.Visible : Visibility.Collapsed;
            analyze.Content="分析三套方案 · "+Price("analysisCent");
            editor.IsEnabled=hasChoice && editable && !busy && !uncertain;
            voices.IsEnabled=!busy && !uncertain && editable;
            theme.IsEnabled=available && !busy && !uncertain;
            foreach(var radio in choiceRadios)
                radio.IsEnabled=!busy && !uncertain && editable
                    && !NarrationUnsaved();
            choicePicker.IsEnabled=!busy && !uncertain && editable
                && !NarrationUnsaved();
            foreach(var button in editButtons)
                button.IsEnabled=!busy && !uncertain && editable;
            editSelected.IsEnabled=hasChoice && !busy && !uncertain
                && editable;
            measure.IsEnabled=hasChoice && editable && !busy && !uncertain
                && editor.Text.Trim().Length>0
                && SelectedVoiceId().Length>0
                && CurrentWorkflowMatches();
            measure.Content=ready ? "已测时 · 直接复用音轨"
                : "试听并测时 · "+Price("audioCent");
            var measured=WorkflowField(
                WorkflowField(current,"speechTiming"),"measuredSeconds");
            var reference=WorkflowField(
                WorkflowField(current,"speechTiming"),"referenceSeconds");
            // Timing and the listen button apply only while editor text and voice equal the saved
            // narration; any edit makes the measured duration stale.
            var matches=editor.Text==WorkflowText(
                    WorkflowField(current,"narration"),"text")
                && SelectedVoiceId()==WorkflowText(
                    WorkflowField(current,"narration"),"voiceId");
            timing.Text=WorkflowJsonNumbers.TryGetDoubleSafe(
                    measured,out var measuredSeconds)
                && WorkflowJsonNumbers.TryGetDoubleSafe(
                    reference,out var referenceSeconds)
                && matches
                ? $"配音 {measuredSeconds:0.00} 秒 / 参考 {referenceSeconds:0.00} 秒"
                    +(ready ? " · 时长合格"
                        : $" · 超出 {Math.Max(0d,measuredSeconds-referenceSeconds):0.00} 秒，请缩短文案")
                : "配音待测时 · 修改文案或音色后需重新试听";
            if(ready)
                quoteText.Text=$"最终视频 {WorkflowText(current,"durationSeconds")} 秒 · {Price("videoCent")}\n当前配音已付费，生成时复用，不再收取配音费。";
            else
                quoteText.Text=QuoteBlockedHint(false,matches,measured,
                    reference);
            quoteText.Foreground=(Brush)Application.Current.Resources[
                ready ? "TextPrimaryOnGlassBrush" : "WarningOnGlassBrush"];
            ToolTipService.SetToolTip(quoteText,quoteText.Text);
            ToolTipService.SetToolTip(confirm,quoteText.Text);
            confirm.IsEnabled=ready && !busy && !uncertain;
            confirm.Content=ready ? "确认视频费用 "+Price("videoCent")
                : "确认最终视频报价";
            // While a recommendation edit exists, applying also needs backend edit support, so the
            // edit is not dropped silently.
            apply.IsEnabled=ready && !busy && !uncertain
                && confirm.IsChecked==true
                && (SelectedEdit() is null || recommendationEditing);
            recover.IsEnabled=!busy;
            history.IsEnabled=!busy;
            reload.IsEnabled=!busy;
            reload.Visibility=!available || voices.Items.Count<=0
                || WorkflowField(Quote(),"videoCent").ValueKind
                    !=JsonValueKind.Number
                ? Visibility.Visible : Visibility.Collapsed;
            voices.PlaceholderText=busy ? "正在读取音色…"
                : available ? "请先保存可用音色，再重新加载"
                : "后台连接完成后加载音色";
            if(back is not null)
                back.IsEnabled=!busy;
            listen.Visibility=loadedAudio.Length>0 && matches
                ? Visibility.Visible : Visibility.Collapsed;
        }

        internal void RenderChoices()
        {
            // Restores the previous flag instead of clearing it, because RenderWorkflow and
            // OnThemeChanged call this while already rendering.
            var wasRendering=rendering;
            rendering=true;
            choices.Children.Clear();
            choicePicker.Items.Clear();
            choiceRadios.Clear();
            editButtons.Clear();
            var selectedId=WorkflowText(current,"selectedRecommendationId");
            foreach(var choice in VideoWorkflowPresentation.GetChoices(current))
            {
                var edit=EditFor(choice);
                choicePicker.Items.Add(new ComboBoxItem
                {
                    Content=edit.Title,
                    Tag=choice.Id
                });
                var content=new StackPanel{Spacing=4};
                content.Children.Add(CreateText(edit.Title,15));
                var summary=CreateText(edit.Summary,14);
                summary.MaxLines=2;
                summary.TextTrimming=TextTrimming.CharacterEllipsis;
                content.Children.Add(summary);
                var radio=new RadioButton
                {
                    Content=content,
                    GroupName="TalkingChoices",
                    IsChecked=choice.Id==selectedId,
                    HorizontalAlignment=HorizontalAlignment.Stretch
                };
                radio.Checked+=async(sender,e)=>await ChooseRecommendationAsync(choice);
                choiceRadios.Add(radio);
                var editButton=new Button
                {
                    Content="编辑方案",
                    MinHeight=36,
                    HorizontalAlignment=HorizontalAlignment.Stretch
                };
                editButtons.Add(editButton);
                editButton.Click+=async(sender,e)=>await EditRecommendationAsync(choice.Id);
                var row=new StackPanel{Spacing=4};
                row.Children.Add(radio);
                row.Children.Add(editButton);
                choices.Children.Add(row);
            }
            // Selects by tag without raising a request, since rendering is set; an unknown id
            // leaves the picker empty.
            choicePicker.SelectedItem=choicePicker.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(x=>x.Tag as string==selectedId);
            empty.Visibility=choices.Children.Count>0
                ? Visibility.Collapsed : Visibility.Visible;
            var selected=VideoWorkflowPresentation.GetChoices(current)
                .FirstOrDefault(x=>x.Id==selectedId);
            details.Text=selected is not null
                ? $"{EditFor(selected).Title}\n{EditFor(selected).Summary}\n\n场景：{EditFor(selected).Scene}\n\n动作：{EditFor(selected).Action}\n\n完整脚本：\n{EditFor(selected).Script}"
                : "";
            rendering=wasRendering;
        }

        internal async Task SelectRecommendationAsync(string id)
        {
            // Switching recommendation would overwrite the edited narration, so the switch is
            // refused and the list is re-rendered to put the radio selection back.
            if(NarrationUnsaved())
            {
                status.Text="口播文案尚未保存，请先试听测时，再切换方案。";
                RenderChoices();
                RefreshValues();
                return;
            }
            await RunOperationAsync(()=>SelectAndQuoteAsync(id));
        }

        internal void RenderWorkflow(JsonElement value)
        {
            if(lifetime.IsCancellationRequested) return;
            // Suppresses the change handlers while controls are filled from server data, so those
            // updates do not clear the confirmation or trigger a selection request.
            rendering=true;
            // Local recommendation edits belong to one workflow and one review result; a new
            // workflow or a different resultSha256 discards them.
            if(WorkflowText(value,"workflowId")!=WorkflowId()
                || WorkflowText(
                    WorkflowField(current,"review"),
                    "resultSha256")
                !=WorkflowText(
                    WorkflowField(value,"review"),
                    "resultSha256"))
                recommendationEdits.Clear();
            // The theme box is overwritten only when switching to another workflow, so
            // re-rendering the same workflow keeps what the user typed.
            if(WorkflowText(value,"workflowId")!=WorkflowId())
                theme.Text=WorkflowText(
                    WorkflowField(value,"constraints"),
                    "creationTheme");
            current=value;
            uncertain=false;
            editor.Text=WorkflowText(
                WorkflowField(value,"narration"),"text");
            var storedVoice=WorkflowText(WorkflowField(value,"narration"),"voiceId");
            if(storedVoice.Length>0)
                voices.SelectedItem=voices.Items.OfType<ComboBoxItem>().FirstOrDefault(
                    x=>WorkflowText((JsonElement)x.Tag!,"voiceId")==storedVoice);
            RenderChoices();
            var audio=WorkflowField(value,"audio");
            status.Text=WorkflowText(audio,"reason");
            if(VideoWorkflowPresentation.IsAnalysisFailure(value))
                status.Text=VideoWorkflowPresentation.AnalysisFailureText(value);
            loadedAudio=WorkflowText(audio,"resultUrl");
            if(!CurrentWorkflowMatches())
                status.Text="这份配置对应其他素材，请回主窗口恢复原素材后再使用。";
            rendering=false;
            RefreshValues();
        }

        internal async Task RunOperationAsync(Func<Task> operation)
        {
            // Only one operation runs at a time; a second click while busy is dropped without a
            // message.
            if(busy || lifetime.IsCancellationRequested)
                return;
            if(!SameAccount())
            {
                status.Text="账号已变化，请重新打开口播设置。";
                return;
            }
            busy=true;
            RefreshValues();
            try
            {
                await operation();
                // Checked again after the awaited work because the account can change while a paid
                // request is in flight; the result is then reported as an error instead of
                // silently accepted.
                if(!SameAccount())
                    throw new InvalidOperationException(
                        "账号已变化，请重新打开设置。");
            }
            catch(Exception ex)
            {
                if(!lifetime.IsCancellationRequested)
                {
                    // A cancelled request may still have been charged by the server, so the user
                    // is told to refresh existing jobs rather than retry and risk paying twice.
                    status.Text=ex is OperationCanceledException
                        ? "请求结果待确认，请刷新已有任务，避免重复付费。"
                        : ex.Message;
                    Services.Logger.Write("口播配置操作未完成："
                        +ex.GetType().Name+" "+ex.Message);
                }
            }
            finally
            {
                busy=false;
                RefreshValues();
            }
        }

        internal async Task<JsonElement> SendAsync(string path,object? body,
            HttpMethod? method=null)
        {
            lifetime.Token.ThrowIfCancellationRequested();
            if(!SameAccount())
                throw new InvalidOperationException(
                    "账号已变化，请重新打开设置。");
            // Set before the request goes out and cleared only by RenderWorkflow, so a request
            // that throws or is cancelled leaves most controls disabled until a fresh workflow is
            // rendered.
            uncertain=true;
            return await client.SendAsync(
                method??HttpMethod.Post,Uri.EscapeDataString(WorkflowId())
                +(path.Length>0?"/"+path:""),
                body,lifetime.Token);
        }

#if false // second copy: the remake settings that are built are the workflow dialog (VideoWorkflowSession) ShowVideoWorkflowAsync opens
        internal async Task SaveNarrationAsync()
        {
            if(!CurrentWorkflowMatches())
                throw new InvalidOperationException(
                    "主窗口素材已变化，请重新打开口播设置。");
            if(voices.SelectedItem is not ComboBoxItem{Tag:JsonElement voice})
                throw new InvalidOperationException("请先选择音色。");
            var narration=WorkflowField(current,"narration");
            // Starts from a copy of every stored narration field so fields this page does not edit
            // are sent back unchanged; Clone keeps the values valid after the source document goes
            // away.
            var body=narration.EnumerateObject()
                .ToDictionary(x=>x.Name,x=>(object?)x.Value.Clone());
            body["text"]=editor.Text;
            body["providerId"]=WorkflowText(voice,"providerId");
            body["voiceId"]=WorkflowText(voice,"voiceId");
            body["voiceKind"]=WorkflowText(voice,"voiceKind");
            body["deliveryMode"]="native";
            body["originalAudio"]="replace";
            body["startSeconds"]=0;
            // Throws if durationSeconds is missing or not an integer; that exception surfaces as
            // the status message through RunOperationAsync.
            body["durationSeconds"]=
                WorkflowField(current,"durationSeconds")
                    .GetInt32();
            // expectedStateRevision lets the server reject the patch when the workflow changed
            // since it was last rendered.
            var response=await SendAsync("",
                new{expectedStateRevision=Revision(),narration=body},
                HttpMethod.Patch);
            RenderWorkflow(response);
        }

        internal void OnTextChanged(object sender,
            TextChangedEventArgs e)
        {
            if(rendering)
                return;
            if(editor.Text!=WorkflowText(
                WorkflowField(current,"narration"),"text"))
                confirm.IsChecked=false;
            RefreshValues();
        }

        internal void OnVoiceSelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            if(rendering)
                return;
            if(SelectedVoiceId()!=WorkflowText(
                WorkflowField(current,"narration"),"voiceId"))
                confirm.IsChecked=false;
            RefreshValues();
        }

        internal void OnThemeChanged(object sender,
            TextChangedEventArgs e)
        {
            if(rendering)
                return;
            recommendationEdits.Clear();
            // Clearing current and issuing a new draft key starts a fresh draft; the previous
            // configuration stays on the server.
            current=default;
            draftKey=Guid.NewGuid().ToString("N");
            confirmationKey="";
            loadedAudio="";
            rendering=true;
            editor.Text="";
            RenderChoices();
            rendering=false;
            confirm.IsChecked=false;
            status.Text=theme.Text.Trim().Length>0
                && !recommendationEditing
                ? "当前后台尚未加载主题与方案编辑支持，请更新后台后使用自定义主题；留空可沿用自动推荐。"
                : "主题已更新，请重新分析三套方案。原有配置保留在历史中。";
            RefreshValues();
        }

        internal async void OnChoiceSelected(object sender,
            SelectionChangedEventArgs e)
        {
            if(rendering)
                return;
            if(choicePicker.SelectedItem is ComboBoxItem{Tag:string id}
                && id!=WorkflowText(current,"selectedRecommendationId"))
                await SelectRecommendationAsync(id);
        }

        internal async void OnApply(object sender,RoutedEventArgs e)
        {
            await ApplyRecommendationAsync(
                WorkflowText(current,"selectedRecommendationId"));
        }

        internal void OnConfirmChecked(object sender,RoutedEventArgs e)
        {
            RefreshValues();
        }

        internal void OnConfirmUnchecked(object sender,RoutedEventArgs e)
        {
            RefreshValues();
        }

        internal Task AnalyzeAsync()
        {
            return analysisProgress.RunAsync(AnalyzeCoreAsync);
        }

        internal async void OnMeasure(object sender,RoutedEventArgs e)
        {
            await RunOperationAsync(async()=>
            {
                // Audio already matching the current text and voice is reused, so no second
                // synthesis fee is charged.
                if(CurrentAudioReady())
                {
                    status.Text="当前文案和音色已有合格音轨，可直接播放，不重复合成收费。";
                    return;
                }
                // Price is read before saving so an unloaded price fails early, before the
                // narration is patched.
                var price=PriceCent("audioCent");
                await SaveNarrationAsync();
                status.Text="正在合成所选音色并测量实际时长…";
                var response=await SendAsync("audio",new{
                    expectedStateRevision=Revision(),
                    priceCent=price,
                    requestKey=WorkflowId()+"-speech-"+Revision()});
                RenderWorkflow(response);
            });
        }

        internal async void OnListen(object sender,RoutedEventArgs e)
        {
            await RunOperationAsync(async()=>
            {
                // A missing or relative audio URL does nothing, with no status message.
                if(!Uri.TryCreate(loadedAudio,UriKind.Absolute,out var source))
                    return;
                var folder=Path.Combine(AppPaths.JobsDirectory,
                    "talking-preview");
                Directory.CreateDirectory(folder);
                // The file name includes the state revision, so new audio after an edit gets a new
                // file while a repeat listen at the same revision plays the cached copy without
                // downloading.
                var output=Path.Combine(folder,
                    WorkflowId()+"-"+Revision()+".mp3");
                if(!File.Exists(output))
                {
                    using var request=new HttpRequestMessage(HttpMethod.Get,
                        source);
                    // Bearer token is attached only when the audio URL shares scheme, authority
                    // and path prefix with the configured endpoint; the trailing slash added here
                    // stops a prefix like "/api" from also matching "/apix".
                    var root=new Uri(endpoint.TrimEnd('/')+"/");
                    if(source.Scheme==root.Scheme
                        && source.Authority==root.Authority
                        && source.AbsolutePath.StartsWith(root.AbsolutePath,
                            StringComparison.Ordinal))
                        request.Headers.Authorization=
                            new AuthenticationHeaderValue("Bearer",login);
                    using var response=await Services.HttpClient.SendAsync(
                        request,lifetime.Token);
                    response.EnsureSuccessStatusCode();
                    var bytes=await response.Content.ReadAsByteArrayAsync(
                        lifetime.Token);
                    await File.WriteAllBytesAsync(output,bytes,
                        lifetime.Token);
                }
                speechPlayer.Source=Windows.Media.Core.MediaSource
                    .CreateFromUri(new Uri(output));
                speechPlayer.Play();
            });
        }
#endif
    }
}
