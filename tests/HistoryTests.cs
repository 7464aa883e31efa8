/*
 * Checks how an OpenCodeFetcher builds its history: creating one loads the history file, and
 * FetchAndSave or PublishResults merge fetched draws into Results, newest first, then save and
 * show them. The tests set the app mode, a history file and the draws to be served before creating
 * the fetcher. They then compare Results, the file, the shown list and, in OpenData mode,
 * HistoryStore's count.
 */
using System.IO;
using System.Linq;
using IntelligentPlanning;
using Xunit;
using LotteryType = IntelligentPlanning.ConfigurationStatus.LotteryType;

/// <summary>The history's jobs: loading at start, refresh and save, queued lines, and the rules they rest on.</summary>
public class HistoryTests : TestBase
{
    [Fact]
    public void StartLoadsTheTextFile()
    {
        File.WriteAllLines(HistoryFile(LotteryType.CQSSC), SscLines(1, 3));
        Assert.Equal(SscLines(1, 3), Fetcher(AppState.tmyl, LotteryType.CQSSC).Results);
    }

    [Fact]
    public void OpenDataStartImportsTheFileOnceThenReadsTheStoresNewestTen()
    {
        AppState.AppType = ConfigurationStatus.AppType.OpenData;
        File.WriteAllLines(HistoryFile(LotteryType.CQSSC), SscLines(1, 12));
        // In OpenData mode the file is imported into HistoryStore once: after the file is emptied,
        // a second fetcher still counts 12 draws but shows only the newest ten, issues 3 to 12.
        Assert.Equal(12, Fetcher(AppState.tmyl, LotteryType.CQSSC).ResultCount);
        File.WriteAllText(HistoryFile(LotteryType.CQSSC), "");
        OpenCodeFetcher fetcher = Fetcher(AppState.tmyl, LotteryType.CQSSC);
        Assert.Equal(12, fetcher.ResultCount);
        Assert.Equal(SscLines(3, 12), fetcher.Results);
    }

    [Fact]
    public void RefreshSortsTrimsSavesAndShows()
    {
        File.WriteAllLines(HistoryFile(LotteryType.CQSSC), SscLines(1, 2));
        Draws(LotteryType.CQSSC, SscDraws(1, 6));
        // Stored issues 1–2 plus served 1–6 make six distinct draws; MaxCount 5 drops issue 1, and
        // Expect becomes issue 7, the one after the newest.
        OpenCodeFetcher fetcher = Fetcher(AppState.tmyl, LotteryType.CQSSC, maxCount: 5);
        Assert.True(fetcher.PublishResults());
        Assert.Equal(SscLines(2, 6), fetcher.Results);
        Assert.Equal(fetcher.Results, File.ReadAllLines(HistoryFile(LotteryType.CQSSC)));
        Assert.Equal(fetcher.Results, Shown());
        Assert.Equal(Issue(7), AppState.tmyl.Expect);
    }

    [Fact]
    public void OpenDataRefreshStoresOnlyNewLinesAndTheNextIssue()
    {
        AppState.AppType = ConfigurationStatus.AppType.OpenData;
        File.WriteAllLines(HistoryFile(LotteryType.CQSSC), SscLines(1, 2));
        // This first fetcher only imports issues 1–2 into the store, so the refresh below adds
        // just 3 and 4, giving a count of 4 and a next issue of 5.
        Fetcher(AppState.tmyl, LotteryType.CQSSC);
        Draws(LotteryType.CQSSC, SscDraws(1, 4));
        OpenCodeFetcher fetcher = Fetcher(AppState.tmyl, LotteryType.CQSSC);
        Assert.True(fetcher.FetchAndSave());
        Assert.Equal(SscLines(1, 4), fetcher.Results);
        Assert.Equal(4, HistoryStore.GetCount("CQSSC"));
        Assert.Equal(Issue(5), fetcher.LastIssue);
        Assert.Equal(4, fetcher.ResultCount);
    }

    [Fact]
    public void OpenDataStoreKeepsEachDrawOnceWhenARefreshOverlapsIt()
    {
        AppState.AppType = ConfigurationStatus.AppType.OpenData;
        AppState.AccountData.Configuration.LotteryMapping["CQSSC"] = "1";
        AppState.FullDownloadRequested = true;
        // The file's ten draws and the full download's fifteen overlap on issues 1–10, yet the
        // store holds 15, not 25, and Results show the newest ten.
        File.WriteAllLines(HistoryFile(LotteryType.CQSSC), SscLines(1, 10));
        Draws(LotteryType.CQSSC, SscDraws(1, 15));
        OpenCodeFetcher fetcher = Fetcher(AppState.fbao, LotteryType.CQSSC, requiredCount: 1);
        Assert.True(fetcher.FetchAndSave());
        Assert.Equal(15, HistoryStore.GetCount("CQSSC"));
        Assert.Equal(SscLines(6, 15), fetcher.Results);
    }

    [Fact]
    public void QueuedLinesReplaceTheHistoryOnTheNextRefresh()
    {
        File.WriteAllLines(HistoryFile(LotteryType.CQSSC), SscLines(1, 2));
        OpenCodeFetcher fetcher = Fetcher(AppState.tmyl, LotteryType.CQSSC);
        AppState.ImportedLines.AddRange(SscLines(5, 7));
        Assert.True(fetcher.PublishResults());
        Assert.Empty(AppState.ImportedLines);
        Assert.Equal(SscLines(5, 7), File.ReadAllLines(HistoryFile(LotteryType.CQSSC)));
        Assert.Equal(SscLines(5, 7), Shown());
    }

    [Fact]
    public void WithoutSignInTheOrdinaryAppKeepsItsHistoryAndOpenDataReportsNoRefresh()
    {
        File.WriteAllLines(HistoryFile(LotteryType.CQSSC), SscLines(1, 2));
        Draws(LotteryType.CQSSC, SscDraws(1, 4));
        OpenCodeFetcher fetcher = Fetcher(AppState.tmyl, LotteryType.CQSSC);
        // Signed out, the ordinary app returns true and keeps its two lines, while OpenData mode
        // returns false.
        AppState.tmyl.PTLoginStatus = false;
        Assert.True(fetcher.FetchAndSave());
        Assert.Equal(SscLines(1, 2), fetcher.Results);
        AppState.AppType = ConfigurationStatus.AppType.OpenData;
        Assert.False(fetcher.FetchAndSave());
    }

    [Fact]
    public void StaleHistoryIsResetOnceRequiredCountNewLinesMeetNoStoredLine()
    {
        File.WriteAllLines(HistoryFile(LotteryType.CQSSC), SscLines(1, 2));
        // Three served draws, 10–12, none matching a stored issue, meet RequiredCount 3, so they
        // replace the history rather than being added.
        Draws(LotteryType.CQSSC, SscDraws(10, 12));
        OpenCodeFetcher fetcher = Fetcher(AppState.tmyl, LotteryType.CQSSC, requiredCount: 3);
        Assert.True(fetcher.FetchAndSave());
        Assert.Equal(SscLines(10, 12), fetcher.Results);
        Assert.Equal(3, fetcher.ResultCount);
    }

    [Fact]
    public void OneNewLineKeepsTheHistoryOnlyWhenItFollowsTheNewestIssue()
    {
        File.WriteAllLines(HistoryFile(LotteryType.CQSSC), SscLines(1, 2));
        Draws(LotteryType.CQSSC, SscDraws(3, 3));
        OpenCodeFetcher fetcher = Fetcher(AppState.tmyl, LotteryType.CQSSC, requiredCount: 5);
        Assert.True(fetcher.FetchAndSave());
        Assert.Equal(SscLines(1, 3), fetcher.Results);
        // Issue 9 does not follow issue 3, and as the only new line it replaces the whole history
        // even though RequiredCount 5 is not met.
        Draws(LotteryType.CQSSC, SscDraws(9, 9));
        Assert.True(fetcher.FetchAndSave());
        Assert.Equal(SscLines(9, 9), fetcher.Results);
    }

    [Fact]
    public void WithoutRequiredCountLinesThatMeetNoStoredLineAreNotTaken()
    {
        File.WriteAllLines(HistoryFile(LotteryType.CQSSC), SscLines(1, 2));
        // Four new draws with no stored issue among them are refused under the fetcher's default
        // RequiredCount, so FetchAndSave reports failure and the history stays.
        Draws(LotteryType.CQSSC, SscDraws(9, 12));
        OpenCodeFetcher fetcher = Fetcher(AppState.tmyl, LotteryType.CQSSC);
        Assert.False(fetcher.FetchAndSave());
        Assert.Equal(SscLines(1, 2), fetcher.Results);
    }
}
