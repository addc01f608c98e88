// Stand-in state: what the cloud backend would keep, held in memory for one run.
namespace CloudStandIn;

public sealed class StandInState
{
    public object Gate { get; } = new();
}
