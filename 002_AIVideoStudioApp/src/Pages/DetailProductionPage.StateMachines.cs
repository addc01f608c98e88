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

        /// <summary>ResolveRoleOverflowAsync as a state machine: one await on the prompt.</summary>
        private partial struct amn
        {
            void IAsyncStateMachine.MoveNext()
            {
                try
                {
                    TaskAwaiter<ContentDialogResult> awaiter;
                    if (nwk != 0)
                    {
                        awaiter = nwm.ResolveRoleOverflowAsync(facts, detailOver, lookOver, lookLimit, state, template, trim).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            nwk = 0;
                            nwn = awaiter;
                            nwl.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = nwn;
                        nwn = default;
                        nwk = -1;
                    }
                    var result = awaiter.GetResult();
                    nwk = -2;
                    nwl.SetResult(result);
                }
                catch (Exception exception)
                {
                    nwk = -2;
                    nwl.SetException(exception);
                }
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine) => nwl.SetStateMachine(stateMachine);
        }

        /// <summary>One quote round: its page, version, account scope and token.</summary>
        private sealed partial class ajm
        {
            public DetailProductionPage nip;
            public int version;
            public string userScope;
            public CancellationToken token;

            internal Task niq(ProductState product)
            {
                var machine = new ctk { abml = AsyncTaskMethodBuilder.Create(), abmm = this, product = product, abmk = -1 };
                machine.abml.Start(ref machine);
                return machine.abml.Task;
            }

            internal partial struct ctk
            {
                public int abmk;
                public AsyncTaskMethodBuilder abml;
                public ajm abmm;
                public ProductState product;
                private DetailProductionFolderInput? abmn;
                private TaskAwaiter<DetailProductionAutomaticPreparation> abmo;
            }
        }
    }
}

/// <summary>A row of the cost dialog: name, analysis and detail cents, ready, missing selling points, quote failed, quote pending.</summary>
internal sealed record cg<T1, T2, T3, T4, T5, T6, T7>(T1 Name, T2 AnalysisCent, T3 DetailCent, T4 Ready, T5 MissingSelling, T6 Failed, T7 Pending);
