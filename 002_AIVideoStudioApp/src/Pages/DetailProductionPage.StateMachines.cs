using System.Runtime.CompilerServices;
using AIVideoStudio.Core.Services;
using Microsoft.UI.Xaml.Controls;

namespace AIVideoStudio.App.Pages
{
    public sealed partial class DetailProductionPage
    {
        /// <summary>Main-image logo and background dialog (the state machine in DetailProductionPage.3.cs).</summary>
        private Task ShowMainImageLogoSettingsAsync()
        {
            var machine = new amm { nwf = AsyncTaskMethodBuilder.Create(), nwg = this, nwe = -1 };
            machine.nwf.Start(ref machine);
            return machine.nwf.Task;
        }

        private partial struct amm
        {
            public int nwe;
            public AsyncTaskMethodBuilder nwf;
            public DetailProductionPage nwg;
            private MainImageSettingsEditor nwh;
            private string? nwi;
            private TaskAwaiter<ContentDialogResult> nwj;
        }
    }
}

/// <summary>A row of the cost dialog: name, analysis and detail cents, ready, missing selling points, quote failed, quote pending.</summary>
internal sealed record cg<T1, T2, T3, T4, T5, T6, T7>(T1 Name, T2 AnalysisCent, T3 DetailCent, T4 Ready, T5 MissingSelling, T6 Failed, T7 Pending);
