/*
 * Builds the page's centre column and footer in code and rearranges the whole workspace for the
 * current window size. BuildStage fills _center from top to bottom: a heading row with two view
 * selectors, the proportion stage with its overlay badge, two reference slots, and the head and
 * body result panels, and it wires their buttons to job loading, saving and restore. BuildFooter
 * puts the scope selector, quote text, action buttons, status and progress into a grid inside a
 * bordered shell in row 2 of _root. AdaptLayout reads _root's actual width and height, so it needs
 * both builders to have run first. The _applying flag is shared: while it is set, the selection
 * and checkbox handlers here do nothing.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
namespace AIVideoStudio.App.Views;

public sealed partial class DigitalHumanStudioPage : Page
{
    private void BuildStage()
    {
        // Column 0 (star) holds the title and summary, and column 1 (auto) holds the two selectors
        // pushed to the right edge.
        var layout = new Grid { ColumnSpacing = 10 };
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var summaryPanel=new StackPanel{Spacing=4}; summaryPanel.Children.Add(Text("人物比例示意",17,false,true)); summaryPanel.Children.Add(_summary);
        layout.Children.Add(summaryPanel);
        var controlsPanel=new StackPanel{Orientation=Orientation.Horizontal,Spacing=6,VerticalAlignment=VerticalAlignment.Top};
        // Items are appended, so each call adds more entries. Setting index 0 means each selector
        // starts with its first item selected.
        _view.Items.Add("全身");_view.Items.Add("头部特写");_view.SelectedIndex=0;
        _angle.Items.Add("正面示意");_angle.Items.Add("侧面示意");_angle.Items.Add("背面示意");_angle.SelectedIndex=0;
        // These give the two selectors accessible names, since they are created here without
        // visible headers.
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(_view,"示意取景");Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(_angle,"示意角度");
        controlsPanel.Children.Add(_view);controlsPanel.Children.Add(_angle);Grid.SetColumn(controlsPanel,1);layout.Children.Add(controlsPanel);
        _center.Children.Add(layout);

        // 458 is only the starting height. AdaptLayout later sets 360, 420 or 458.
        _stage.Height=458;_stage.MinHeight=300;_stage.Background=ResourceBrush("SurfaceAccentSoftBrush");_stage.CornerRadius=new CornerRadius(10);
        // The figure is added before the badge, so the badge is drawn on top of it in the stage's
        // top-left corner.
        _stage.Children.Add(_figure);
        var badge=new Border{Background=ResourceBrush("SurfaceSolidBrush"),CornerRadius=new CornerRadius(5),Padding=new Thickness(9,4,9,4),HorizontalAlignment=HorizontalAlignment.Left,VerticalAlignment=VerticalAlignment.Top,Margin=new Thickness(14),Child=Text("比例示意 · 非生成图片",11,true,false)};
        _stage.Children.Add(badge);
        _center.Children.Add(_stage);_center.Children.Add(_stageHint);

        var attachments=new Grid{ColumnSpacing=16,RowSpacing=12};
        attachments.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});attachments.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});
        // The attachments grid defines no rows, so both cells sit in row 0. The makeup slot stays
        // in the default column 0 and the hair slot moves to column 1.
        attachments.Children.Add(CreateReference("makeup","妆容参考","可选 · 仅参考妆容"));
        var hair=CreateReference("hair","发型参考","可选 · 仅参考发型");Grid.SetColumn(hair,1);attachments.Children.Add(hair);
        _center.Children.Add(attachments);

        var resultsPanel=new StackPanel{Spacing=10,Padding=new Thickness(0,10,0,0)};resultsPanel.Children.Add(_resultTitle);resultsPanel.Children.Add(_stageProgress);resultsPanel.Children.Add(_resultMessage);
        _resultSelector.Items.Add("全身三视图");_resultSelector.Items.Add("头肩六视图");_resultSelector.SelectedIndex=0;
        var bodyCard=new Border{Child=_resultImage,Background=ResourceBrush("SurfaceAccentSoftBrush"),CornerRadius=new CornerRadius(8),MinHeight=120,Padding=new Thickness(10)};
        _bodyResultPanel.Children.Add(bodyCard);_openResult.HorizontalAlignment=HorizontalAlignment.Left;_reloadResult.HorizontalAlignment=HorizontalAlignment.Left;
        _openResult.Content="放大全身三视图原图";
        _bodyResultPanel.Children.Add(_openResult);_bodyResultPanel.Children.Add(_reloadResult);
        // Insert at index 0 puts the heading above the card and buttons, even though they were
        // added first.
        _bodyResultPanel.Children.Insert(0,Text("全身三视图",14,false,true));
        _headResultPanel.Children.Add(Text("头肩六视图",14,false,true));_headResultPanel.Children.Add(_headMessage);
        _headResultPanel.Children.Add(new Border{Child=_headImage,Background=ResourceBrush("SurfaceAccentSoftBrush"),CornerRadius=new CornerRadius(8),MinHeight=120,Padding=new Thickness(10)});
        _headResultPanel.Children.Add(_saveHead);_headResultPanel.Children.Add(_openHead);_headResultPanel.Children.Add(_reloadHead);
        // These are only the starting positions: head results in column 0, body results in column
        // 1.
        _resultColumns.Children.Add(_headResultPanel);Grid.SetColumn(_headResultPanel,0);_resultColumns.Children.Add(_bodyResultPanel);Grid.SetColumn(_bodyResultPanel,1);
        resultsPanel.Children.Add(_resultColumns);
        resultsPanel.Children.Add(_restore);_center.Children.Add(resultsPanel);
        // Head reload needs only a non-null job, whatever its status.
        _openHead.Click+=(_,_)=>OpenHead();_reloadHead.Click+=async(_,_)=>{if(_job is not null)await LoadHeadAsync(_job,true);};_saveHead.Click+=async(_,_)=>await SaveHeadOnlyAsync();
        // Body reload runs only when the status equals "SUCCEEDED" exactly. With a null _job the
        // ?. comparison is false, so the click does nothing.
        _openResult.Click+=(_,_)=>OpenResult();_reloadResult.Click+=async(_,_)=>{if(_job?.Status=="SUCCEEDED")await LoadResultAsync(_job,true);};
        _restore.Click+=async(_,_)=>await RestoreLastAsync();
    }

    private void BuildFooter()
    {
        // Only the top edge has a border, which draws one line between the footer and the
        // workspace above it.
        var shell=new Border{Background=ResourceBrush("SurfaceSolidBrush"),BorderBrush=ResourceBrush("StrokeGlassBrush"),BorderThickness=new Thickness(0,1,0,0),Padding=new Thickness(22,12,22,14),Child=_footer};
        _footer.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});_footer.ColumnDefinitions.Add(new ColumnDefinition{Width=GridLength.Auto});
        _footer.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});_footer.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});_footer.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});
        // The Full option is always added first, so the SelectedIndex of 0 below always picks it.
        // For example, editing a target that has an existing model gives the options Full and
        // BodyOnly.
        _scopeSelector.Items.Add(new ComboBoxItem{Content="完整数字人（头肩+全身）· 200分",Tag=PortraitScope.Full});
        if(_editTarget is null)_scopeSelector.Items.Add(new ComboBoxItem{Content="只做头肩六视图 · 50分",Tag=PortraitScope.HeadOnly});
        if(_hasExistingModel)_scopeSelector.Items.Add(new ComboBoxItem{Content="只做全身三视图 · 150分（复用现有头肩）",Tag=PortraitScope.BodyOnly});
        // The selection is set before the handler is attached, so the first selection does not run
        // it. An item whose Tag is not a PortraitScope falls back to Full. Choosing BodyOnly also
        // runs Select(_identity, "preserve") before UpdateControls.
        _scopeSelector.SelectedIndex=0;_scopeSelector.SelectionChanged+=(_,_)=>{if(!_applying){_scope=(_scopeSelector.SelectedItem as ComboBoxItem)?.Tag is PortraitScope value?value:PortraitScope.Full;if(_scope==PortraitScope.BodyOnly)Select(_identity,"preserve");UpdateControls();}};_editControls.Add(_scopeSelector);
        _footerCopy.Children.Add(_scopeSelector);_footerCopy.Children.Add(_quoteText);_footerCopy.Children.Add(_quoteDetail);_footerCopy.Children.Add(_completeInOneGo);_footer.Children.Add(_footerCopy);
        // The chained assignments give both buttons the same minimum height and padding.
        _generate.Style=ResourceStyle("PrimaryActionButtonStyle");_generate.MinHeight=_save.MinHeight=42;_save.Padding=_generate.Padding=new Thickness(16,9,16,9);
        _footerActions.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});_footerActions.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});
        // The actions start in footer column 1, row 0, beside the copy text. AdaptLayout may move
        // them below it.
        _footerActions.Children.Add(_generate);Grid.SetColumn(_save,1);_footerActions.Children.Add(_save);Grid.SetColumn(_footerActions,1);_footer.Children.Add(_footerActions);
        Grid.SetRow(_status,1);Grid.SetColumnSpan(_status,2);_footer.Children.Add(_status);Grid.SetRow(_progress,2);Grid.SetColumnSpan(_progress,2);_footer.Children.Add(_progress);
        _generate.Click+=async(_,_)=>await GenerateAsync(false);
        // Checking and unchecking both refresh the controls, unless _applying is set.
        _save.Click+=async(_,_)=>await SaveAsync();Grid.SetRow(shell,2);_root.Children.Add(shell);_completeInOneGo.Checked+=(_,_)=>{if(!_applying)UpdateControls();};_completeInOneGo.Unchecked+=(_,_)=>{if(!_applying)UpdateControls();};
    }

    private void AdaptLayout()
    {
        // Below 980 px the three panes stack into one column inside the outer scroller. For
        // example, a width of 900 is merged and a width of 1000 is not.
        var width=_root.ActualWidth;var merged=width<980;
        _workspaceScroll.VerticalScrollMode=merged?ScrollMode.Enabled:ScrollMode.Disabled;_workspaceScroll.VerticalScrollBarVisibility=merged?ScrollBarVisibility.Auto:ScrollBarVisibility.Disabled;
        // When merged, NaN lets the grid grow to its content so the outer scroller scrolls it.
        // Otherwise the grid is held to the viewport height, at least 120, and each pane scrolls
        // on its own.
        _workspace.Height=merged?double.NaN:Math.Max(120,_workspaceScroll.ActualHeight);
        // The definitions are cleared on each call, so repeated resizes don't stack up extra rows
        // or columns.
        _workspace.ColumnDefinitions.Clear();_workspace.RowDefinitions.Clear();
        if(merged)
        {
            _workspace.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});
            for(var i=0;i<3;i++)_workspace.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});
            Grid.SetColumn(_leftScroll,0);Grid.SetColumn(_centerScroll,0);Grid.SetColumn(_rightScroll,0);
            Grid.SetRow(_leftScroll,0);Grid.SetRow(_centerScroll,1);Grid.SetRow(_rightScroll,2);
            // At 650 px and wider, the merged left pane lays its two panels side by side at 320
            // and 220 px. Below that it stacks them at auto width.
            _left.Orientation=width>=650?Orientation.Horizontal:Orientation.Vertical;
            _sourcesPanel.Width=width>=650?320:double.NaN;_navPanel.Width=width>=650?220:double.NaN;
            // If the left pane's last child is a TextBlock, it is hidden in the merged layout and
            // shown again in the wide layout.
            if(_left.Children.LastOrDefault()is TextBlock hint)hint.Visibility=Visibility.Collapsed;
            // Inner scrolling is turned off so that only the outer scroller moves.
            foreach(var scroll in new[]{_leftScroll,_centerScroll,_rightScroll}){scroll.VerticalScrollMode=ScrollMode.Disabled;scroll.VerticalScrollBarVisibility=ScrollBarVisibility.Disabled;}
        }
        else
        {
            // For example, a width of 1100 gives columns of 210, star and 280, and a width of 1300
            // gives 230, star and 306.
            _workspace.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(width<1200?210:230)});
            _workspace.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)});
            _workspace.ColumnDefinitions.Add(new ColumnDefinition{Width=new GridLength(width<1200?280:306)});
            _workspace.RowDefinitions.Add(new RowDefinition{Height=new GridLength(1,GridUnitType.Star)});
            var c=0;foreach(var scroll in new[]{_leftScroll,_centerScroll,_rightScroll}){Grid.SetColumn(scroll,c++);Grid.SetRow(scroll,0);scroll.VerticalScrollMode=ScrollMode.Enabled;scroll.VerticalScrollBarVisibility=ScrollBarVisibility.Auto;}
            _left.Orientation=Orientation.Vertical;_sourcesPanel.Width=_navPanel.Width=double.NaN;
            if(_left.Children.LastOrDefault()is TextBlock hint)hint.Visibility=Visibility.Visible;
        }
        // This reads as (height < 720 and not merged) ? 360 : (width < 650 ? 420 : 458). For
        // example, a width of 1000 with a height of 700 gives 360. A width of 600 gives 420. A
        // width of 800 with a height of 600 is merged, so it gives 458.
        _stage.Height=_root.ActualHeight<720&&!merged?360:width<650?420:458;
        // The flag is true for any width below 1100, which includes every merged width.
        ConfigureResultColumns(merged || width < 1100);
        // Below 850 px the actions take row 1 across both columns, and status and progress shift
        // to rows 2 and 3. The footer has only three rows, so the loop that follows adds a fourth.
        // At wider widths the rows go back to 0, 1 and 2.
        var narrow=width<850;Grid.SetColumn(_footerActions,narrow?0:1);Grid.SetRow(_footerActions,narrow?1:0);Grid.SetColumnSpan(_footerActions,narrow?2:1);Grid.SetRow(_status,narrow?2:1);Grid.SetRow(_progress,narrow?3:2);
        while(_footer.RowDefinitions.Count<4)_footer.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});
        // In the narrow layout the action buttons stretch to full width. Below 650 px the header
        // state is hidden.
        _footerActions.HorizontalAlignment=narrow?HorizontalAlignment.Stretch:HorizontalAlignment.Right;_headerState.Visibility=width<650?Visibility.Collapsed:Visibility.Visible;
    }
}
