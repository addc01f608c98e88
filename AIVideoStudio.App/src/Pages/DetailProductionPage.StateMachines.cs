using System.Runtime.CompilerServices;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages
{
    public sealed partial class DetailProductionPage
    {
        /// <summary>Main-image logo and background dialog (the state machine in DetailProductionPage.LogoSettingsMachine.cs).</summary>
        private Task ShowMainImageLogoSettingsAsync()
        {
            var machine = new MainImageSettingsMachine { builder = AsyncTaskMethodBuilder.Create(), hostPage = this, machineState = -1 };
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        private partial struct MainImageSettingsMachine
        {
            public int machineState;
            public AsyncTaskMethodBuilder builder;
            public DetailProductionPage hostPage;
            private MainImageSettingsEditor editor;
            private string? existingLogoPath;
            private TaskAwaiter<ContentDialogResult> dialogAwaiter;
        }
    }
}

/// <summary>A row of the cost dialog: name, analysis and detail cents, ready, missing selling points, quote failed, quote pending.</summary>
internal sealed record CostDialogRow<T1, T2, T3, T4, T5, T6, T7>(T1 Name, T2 AnalysisCent, T3 DetailCent, T4 Ready, T5 MissingSelling, T6 Failed, T7 Pending);
