/*
 * Checks HistoryFilters.Matches and HistoryPagination.Slice with small fixed inputs. The inputs
 * are four rows that differ in kind, state, age and text, and a list of 65 numbers split into
 * pages of 30. The expected arrays pin which filter code keeps which row and how an out-of-range
 * page is clamped.
 */
using AIVideoStudio.Core.Services;

namespace AIVideoStudio.Tests.History;

public class HistoryListTests
{
    [Fact]
    public void TheFiltersKeepRowsByKindStateDateAndSearch()
    {
        var now = DateTimeOffset.Now;
        // Ages of 0, 3, 10 and 40 days fall on either side of the two date cut-offs; only photo
        // carries a title and a job id to search.
        HistoryFilters.Row photo = new("图片", "已完成", now.AddDays(-3), "白T恤", "job-7"), board = new("搭配图", "生成中", now.AddDays(-10)),
            video = new("视频", "失败", now.AddDays(-40)), live = new("实况", "已取消", now);
        HistoryFilters.Row[] rows = [photo, board, video, live];
        HistoryFilters.Row[] Kept(string search, int kind, int state, int date) =>
            rows.Where(row => HistoryFilters.Matches(row, search, kind, state, date)).ToArray();

        Assert.Equal(rows, Kept("", 0, 0, 0));
        Assert.Equal([photo, board], Kept("", 1, 0, 0));
        Assert.Equal([video, live], Kept("", 2, 0, 0));
        Assert.Equal([board], Kept("", 0, 1, 0));
        Assert.Equal([photo], Kept("", 0, 2, 0));
        Assert.Equal([video, live], Kept("", 0, 3, 0));
        Assert.Equal([photo, board, live], Kept("", 0, 0, 1));
        Assert.Equal([photo, live], Kept("", 0, 0, 2));
        Assert.Equal([video], Kept("失败", 0, 0, 0));
        // Search ignores case: the lower-case t finds the title and upper-case JOB-7 finds the job
        // id.
        Assert.Equal([photo], Kept("白t恤", 0, 0, 0));
        Assert.Equal([photo], Kept("JOB-7", 0, 0, 0));
    }

    [Fact]
    public void APageOutOfRangeIsMovedToTheLastPage()
    {
        var items = Enumerable.Range(1, 65).ToList();

        // The index is zero-based, so index 1 of 65 items in pages of 30 holds items 31 to 60 of
        // three pages.
        var second = HistoryPagination.Slice(items, 1, 30);
        Assert.Equal((1, 3, 65), (second.Index, second.Pages, second.Total));
        Assert.Equal(Enumerable.Range(31, 30), second.Items);

        // Index 5 is past the last page, so it is moved to index 2, which holds the last five
        // items, 61 to 65.
        var past = HistoryPagination.Slice(items, 5, 30);
        Assert.Equal(2, past.Index);
        Assert.Equal(Enumerable.Range(61, 5), past.Items);

        // An empty list still reports one page, and the negative index becomes 0.
        var empty = HistoryPagination.Slice(new List<int>(), -1, 30);
        Assert.Equal((0, 1, 0), (empty.Index, empty.Pages, empty.Total));
    }
}
