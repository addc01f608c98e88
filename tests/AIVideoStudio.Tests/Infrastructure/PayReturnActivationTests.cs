/*
 * Checks that PayReturnActivation rejoins the link arguments after the executable path, which the
 * shell split at a space, into one link joined by single spaces. It returns null when the command
 * line holds no such link.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.Infrastructure;

public class PayReturnActivationTests
{
    [Fact]
    public void TheLinkIsTakenWholeFromACommandLineThatExplorerSplit()
    {
        var link = PayReturnActivation.FromCommandLine(
            [@"C:\Program Files\AIVideo\AIVideoStudio.exe", "aivideo://pay-return?out_trade_no=T1&subject=充值", "100元"]);

        Assert.Equal("aivideo://pay-return?out_trade_no=T1&subject=充值 100元", link);
        Assert.Null(PayReturnActivation.FromCommandLine([@"C:\AIVideoStudio.exe", "--verbose"]));
    }
}
