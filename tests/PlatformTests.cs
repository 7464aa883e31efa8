/*
 * Runs each platform's fetch against a local server that serves the configured draws, then checks
 * the merged history and what each platform records from its reply: next issue, prize, token,
 * rates and IDs. The failure cases set a reply status for the lottery and check FailCount, sign-in
 * status and the recorded messages. The last test receives a pushed draw over WebSocket and
 * replays it through OnMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using IntelligentPlanning;
using Xunit;
using LotteryType = IntelligentPlanning.ConfigurationStatus.LotteryType;

/// <summary>Each platform's fetcher against the stand-in, and the failure paths they share.</summary>
public class PlatformTests : TestBase
{
    /// <summary>
    /// GetField returns null for a name AppState lacks, so a misspelt name fails with
    /// NullReferenceException.
    /// </summary>
    private static PTBase Platform(string name)
    {
        return (PTBase)typeof(AppState).GetField(name).GetValue(null);
    }

    [Theory]
    [InlineData("gdyl", true)]
    [InlineData("lgzx", true)]
    [InlineData("sund", false)]
    [InlineData("qiyi", true)]
    [InlineData("ddyl", true)]
    [InlineData("hryl", true)]
    [InlineData("fbao", true)]
    [InlineData("tmyl3", true)]
    [InlineData("dzyl", true)]
    [InlineData("xb2yl", true)]
    [InlineData("v6yl", false)]
    public void FetcherAddsTheDrawsNewerThanTheStoredOnes(string name, bool setsNextIssue)
    {
        // Issues 1–2 are stored and 1–5 are served with RequiredCount 3, so three new draws join
        // two matching ones; sund and v6yl leave Expect empty, while the others set it to issue 6.
        File.WriteAllLines(HistoryFile(LotteryType.CQSSC), SscLines(1, 2));
        Draws(LotteryType.CQSSC, SscDraws(1, 5));
        OpenCodeFetcher fetcher = Fetcher(Platform(name), LotteryType.CQSSC, requiredCount: 3);
        Assert.True(fetcher.FetchAndSave());
        Assert.Equal(SscLines(1, 5), fetcher.Results);
        Assert.Equal(5, File.ReadAllLines(HistoryFile(LotteryType.CQSSC)).Length);
        Assert.Equal(setsNextIssue ? Issue(6) : "", Platform(name).Expect);
    }

    [Fact]
    public void LgzxTakesThePrizeFromTheReturnPoint()
    {
        Draws(LotteryType.CQSSC, SscDraws(1, 5));
        Assert.True(Fetcher(AppState.lgzx, LotteryType.CQSSC, requiredCount: 1).FetchAndSave());
        Assert.Equal("1930", AppState.lgzx.Prize);
    }

    [Theory]
    [InlineData("gdyl")]
    [InlineData("lgzx")]
    public void VrLotteriesReadTheVrPageAndItsToken(string name)
    {
        string code = "03,01,10,02,04,05,06,07,08,09";
        // The served VR codes carry leading zeros, but both the stored line and the expected
        // Results use the unpadded form "3,1,10,…". Issue 2 therefore matches, and only issues 3
        // and 4 are added.
        Draws(LotteryType.VRPK10, Enumerable.Range(1, 4).Select(n => Issue(n) + "\t" + code).ToArray());
        File.WriteAllLines(HistoryFile(LotteryType.VRPK10), new[] { Issue(2) + "\t3,1,10,2,4,5,6,7,8,9" });
        OpenCodeFetcher fetcher = Fetcher(Platform(name), LotteryType.VRPK10, requiredCount: 2);
        Assert.True(fetcher.FetchAndSave());
        Assert.Equal(new[] { 4, 3, 2 }.Select(n => Issue(n) + "\t3,1,10,2,4,5,6,7,8,9"), fetcher.Results);
        // 32 is the length of a GUID in "N" format, the form the server's page puts in its hidden
        // token field.
        Assert.Equal(32, Platform(name).Token.Length);
    }

    [Theory]
    [InlineData(LotteryType.GD11X5, "1,2,3,4,5", "01,02,03,04,05")]
    [InlineData(LotteryType.FC3D, "1,2,3", "123")]
    [InlineData(LotteryType.CQSSC, "1,2,3,4", null)]
    [InlineData(LotteryType.BNBTCUPDOWN, "1,2", null)]
    public void CodesAreKeptOnlyInTheirGroupsForm(LotteryType lottery, string drawn, string expected)
    {
        // Each group's form is checked: 11x5 numbers gain a leading zero and FC3D digits are
        // joined. A four-number CQSSC code and a two-number BNBTCUPDOWN code are refused, leaving
        // Results empty. In the accepted cases only issues 3 and 2 of the three served appear.
        Draws(lottery, Enumerable.Range(1, 3).Select(n => Issue(n) + "\t" + drawn).ToArray());
        OpenCodeFetcher fetcher = Fetcher(AppState.lgzx, lottery, requiredCount: 1);
        Assert.Equal(expected != null, fetcher.FetchAndSave());
        Assert.Equal(expected == null ? new string[0] : new[] { Issue(3) + "\t" + expected, Issue(2) + "\t" + expected }, fetcher.Results);
    }

    [Fact]
    public void Pk10IssuesGetTheirRecordedDateOrToday()
    {
        Draws(LotteryType.PK10, Enumerable.Range(1, 3).Select(n => Issue(n) + "\t10,9,8,7,6,5,4,3,2,1").ToArray());
        // An issue with a recorded date keeps that date as its prefix, while the others get
        // today's date; GetLatestIssue returns the prefixed form.
        AppState.PK10IssueDates[Issue(2)] = "2026-01-02";
        OpenCodeFetcher fetcher = Fetcher(AppState.gdyl, LotteryType.PK10, requiredCount: 1);
        Assert.True(fetcher.FetchAndSave());
        string today = DateTime.Now.ToString("yyyy-MM-dd ");
        Assert.Equal(new[] { today + Issue(3) + "\t10,9,8,7,6,5,4,3,2,1", "2026-01-02 " + Issue(2) + "\t10,9,8,7,6,5,4,3,2,1" }, fetcher.Results);
        Assert.Equal(today + Issue(3), fetcher.GetLatestIssue());
    }

    [Fact]
    public void AnEmptyReplyReLogsInAndGivesUpPastTheRetryCount()
    {
        File.WriteAllLines(HistoryFile(LotteryType.CQSSC), SscLines(1, 2));
        Draws(LotteryType.CQSSC);
        OpenCodeFetcher fetcher = Fetcher(AppState.gdyl, LotteryType.CQSSC);
        // With no draws served, the first failure counts once and keeps the session. Once
        // FailCount has been set to 10, the next failure signs out and gives a warning containing
        // 登录失效, and the stored history stays.
        Assert.False(fetcher.FetchAndSave());
        Assert.Equal(1, AppState.gdyl.FailCount);
        Assert.True(AppState.gdyl.PTLoginStatus);
        AppState.gdyl.FailCount = 10;
        Assert.False(fetcher.FetchAndSave());
        Assert.False(AppState.gdyl.PTLoginStatus);
        Assert.Contains("登录失效", AppStatus.WarnMessage);
        Assert.Equal(SscLines(1, 2), fetcher.Results);
    }

    [Theory]
    [InlineData("CQSSC", 1)]
    [InlineData("PK10", 0)]
    public void InOpenDataModeOnlyTheMappedLotteryReLogsIn(string mapped, int failures)
    {
        AppState.AppType = ConfigurationStatus.AppType.OpenData;
        // sund counts a failure only when LoginLotteryCodes maps its name to the fetched lottery:
        // "CQSSC" gives FailCount 1, while "PK10" leaves it at 0.
        AppState.LoginLotteryCodes["SUND"] = mapped;
        Draws(LotteryType.CQSSC);
        Assert.False(Fetcher(AppState.sund, LotteryType.CQSSC).FetchAndSave());
        Assert.Equal(failures, AppState.sund.FailCount);
    }

    [Theory]
    [InlineData(403, "平台开奖返回403，请联系平台客服确认。")]
    [InlineData(500, "平台开奖返回InternalServerError，网路环境不佳。")]
    public void AFailedRequestIsRecordedAndShown(int status, string message)
    {
        // The message carries the status: 403 gets its own text, while 500 is written by its
        // HttpStatusCode name, InternalServerError. The same text goes to WarnMessage and to the
        // single recorded error.
        Status(LotteryType.CQSSC, status);
        Assert.False(Fetcher(AppState.gdyl, LotteryType.CQSSC).PublishResults());
        Assert.Equal(message, AppStatus.WarnMessage);
        Assert.Equal(message, AppStatus.ErrorMessages.Single().Message);
    }

    [Theory]
    [InlineData("dzyl", LotteryType.CQSSC, 417)]
    [InlineData("dzyl", LotteryType.CQSSC, 401)]
    [InlineData("ztyl", LotteryType.BNBTCUPDOWN, 417)]
    [InlineData("tmyl", LotteryType.CQSSC, 417)]
    [InlineData("tmyl3", LotteryType.CQSSC, 417)]
    [InlineData("xb2yl", LotteryType.CQSSC, 401)]
    [InlineData("v6yl", LotteryType.CQSSC, 417)]
    public void ASessionRefusalReLogsIn(string name, LotteryType lottery, int status)
    {
        // 401 and 417 each count as one failure for these platforms.
        Status(lottery, status);
        Assert.False(Fetcher(Platform(name), lottery).FetchAndSave());
        Assert.Equal(1, Platform(name).FailCount);
    }

    [Theory]
    [InlineData("dzyl")]
    [InlineData("v6yl")]
    public void AReplyThatCannotBeReadIsRecordedAndReLogsIn(string name)
    {
        // A status of 200 yields a JSON body of code and message that these platforms cannot read;
        // for v6yl the body is not Base64 either.
        Status(LotteryType.CQSSC, 200);
        Assert.False(Fetcher(Platform(name), LotteryType.CQSSC).FetchAndSave());
        Assert.Equal("开奖失败，返回资料异常", AppStatus.ErrorMessages.Single().Message);
        Assert.Equal(1, Platform(name).FailCount);
    }

    [Fact]
    public void DzylMovesTheIssueAndReadsTheRates()
    {
        Draws(LotteryType.CQSSC, SscDraws(1, 3));
        Assert.True(Fetcher(AppState.dzyl, LotteryType.CQSSC, requiredCount: 1).FetchAndSave());
        // Besides the draws, dzyl's fetch sets the next issue, the USDT rate, the ratio for key 1
        // and the special rules.
        Assert.Equal(Issue(4), LotteryHelper.NextExpect);
        Assert.Equal(7.1m, AppStatus.CurrencyExchangeRate["USDT"]);
        Assert.Equal(0.95m, AppStatus.dzRatios["1"]);
        Assert.Equal("rule", AppStatus.SpecialRules.Single());
    }

    [Fact]
    public void UpDownLotteriesOnZtylBecomeRiseAndFallLines()
    {
        // Each "begin,end" pair becomes a direction word, the begin value with a sign, and the end
        // value in brackets. For example, 100,105 gives 涨 +100.00(105.00) and 105,100 gives 跌
        // -105.00(100.00), while equal values give 平 with no sign.
        Draws(LotteryType.BNBTCUPDOWN, Issue(1) + "\t100,105", Issue(2) + "\t105,100", Issue(3) + "\t100,100");
        OpenCodeFetcher fetcher = Fetcher(AppState.ztyl, LotteryType.BNBTCUPDOWN, requiredCount: 1);
        Assert.True(fetcher.FetchAndSave());
        Assert.Equal(new[] { Issue(3) + "\t平 100.00(100.00)", Issue(2) + "\t跌 -105.00(100.00)", Issue(1) + "\t涨 +100.00(105.00)" }, fetcher.Results);
        Assert.Equal(Issue(4), AppState.ztyl.Expect);
        Assert.Equal("0.95:0.95", AppState.ztyl.PrizeStorage["_BNBTCUPDOWN"]);
    }

    [Fact]
    public void FbaoTurnsBnbBtcResultsIntoRiseAndFallLines()
    {
        Draws(LotteryType.BNBTCUPDOWN, Issue(1) + "\t-1.5,100");
        OpenCodeFetcher fetcher = Fetcher(AppState.fbao, LotteryType.BNBTCUPDOWN, requiredCount: 1);
        Assert.True(fetcher.FetchAndSave());
        // For fbao, "-1.5,100" gives 跌 -1.50 with -1.5 ÷ 100 = -0.015 in percent form, and
        // ExpectID "2" is one past the single served draw.
        Assert.Equal(Issue(1) + "\t跌 -1.50(" + (-0.015m).ToString("P2") + ")", fetcher.Results.Single());
        Assert.Equal("2", AppState.fbao.ExpectID);
        Assert.Equal(Issue(1), AppState.fbao.LastCycleValue);
    }

    [Fact]
    public void FbaoReLogsInWithThreeRetriesWhileTheSessionMustBeRenewed()
    {
        Draws(LotteryType.CQSSC, SscDraws(1, 3));
        OpenCodeFetcher fetcher = Fetcher(AppState.fbao, LotteryType.CQSSC, requiredCount: 1);
        AppState.fbao.NeedRelogin = true;
        AppState.fbao.FailCount = 3;
        // With NeedRelogin set and FailCount already at 3, the fetch fails and the platform is
        // signed out.
        Assert.False(fetcher.FetchAndSave());
        Assert.False(AppState.fbao.PTLoginStatus);
    }

    [Fact]
    public void AFullOpenDataDownloadRunsOnceBeforeFbaoFetches()
    {
        Draws(LotteryType.CQSSC, SscDraws(1, 120));
        AppState.AccountData.Configuration.LotteryMapping["CQSSC"] = "1";
        AppState.FullDownloadRequested = true;
        OpenCodeFetcher fetcher = Fetcher(AppState.fbao, LotteryType.CQSSC, requiredCount: 1);
        // The full download runs first and clears FullDownloadRequested; of the 120 draws, Results
        // show the newest 20, issues 101 to 120.
        Assert.True(fetcher.FetchAndSave());
        Assert.False(AppState.FullDownloadRequested);
        Assert.True(AppState.FullDownloadDone);
        Assert.False(AppState.OpenDataEnded);
        Assert.Equal(SscLines(101, 120), fetcher.Results);
        Assert.Equal(Url + "/TUHAOPLUS.ashx", OpenCodeFetcher.GetOpenDataApiUrl());
    }

    [Fact]
    public void AnOpenDataReplyOfMinusOneEndsTheDownloadAndIsFlagged()
    {
        // Lottery id 99 has no served draws, so the open-data reply is -1; the download is flagged
        // as ended, while FetchAndSave still succeeds.
        Draws(LotteryType.CQSSC, SscDraws(1, 3));
        AppState.AccountData.Configuration.LotteryMapping["CQSSC"] = "99";
        AppState.FullDownloadRequested = true;
        Assert.True(Fetcher(AppState.fbao, LotteryType.CQSSC, requiredCount: 1).FetchAndSave());
        Assert.True(AppState.OpenDataEnded);
    }

    [Fact]
    public void CgCrawlServesLotteriesNamedWithRiseAndFallOnAnyPlatform()
    {
        // With CgUrl pointing at the test server, tmyl's BTCUPDOWN lottery uses it: "3.5,100.25"
        // becomes 涨 +3.50(100.25), and Expect and ExpectID move to the issue after 2 and its
        // number 3.
        HttpHelper.CgUrl = Url;
        Draws(LotteryType.BTCUPDOWN, Issue(1) + "\t3.5,100.25", Issue(2) + "\t-2,98");
        OpenCodeFetcher fetcher = Fetcher(AppState.tmyl, LotteryType.BTCUPDOWN, requiredCount: 1);
        Assert.True(fetcher.FetchAndSave());
        Assert.Equal(new[] { Issue(2) + "\t跌 -2.00(98.00)", Issue(1) + "\t涨 +3.50(100.25)" }, fetcher.Results);
        Assert.Equal(Issue(3), AppState.tmyl.Expect);
        Assert.Equal("3", AppState.tmyl.ExpectID);
    }

    [Fact]
    public void APushedDrawGoesToTheFrontOnceAndIsSavedAndShown()
    {
        File.WriteAllLines(HistoryFile(LotteryType.CQSSC), SscLines(1, 2));
        Draws(LotteryType.CQSSC, SscDraws(1, 2));
        OpenCodeFetcher fetcher = Fetcher(AppState.v6yl, LotteryType.CQSSC);
        AppState.Fetcher = fetcher;
        fetcher.FetchAndSave();
        // The pause gives the connection time to open and gives the server's once-a-second file
        // check time to take its snapshot, so the draw added next is seen as new and pushed.
        Thread.Sleep(1500);
        Draws(LotteryType.CQSSC, SscDraws(1, 3));
        // Waits up to 50 × 100 ms = 5 s for the pushed issue 3 to reach the front of Results.
        for (int i = 0; i < 50 && fetcher.Results[0] != SscLines(3, 3)[0]; i++)
        {
            Thread.Sleep(100);
        }
        Assert.Equal(SscLines(1, 3), fetcher.Results);
        Assert.Equal(SscLines(1, 3), File.ReadAllLines(HistoryFile(LotteryType.CQSSC)));
        Assert.Equal(SscLines(1, 3), Shown());
        // Replaying issue 3 through OnMessage, as Base64 JSON naming lottery 1 the way the server
        // does, must not add a second line.
        string push = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"lottery\":\"1\",\"data\":[{\"periods\":\"" + Issue(3) + "\",\"number\":\"3,3,3,3,3\"}]}"));
        Utility.WebSocketHelper.OnMessage(push);
        Assert.Equal(SscLines(1, 3), fetcher.Results);
    }
}
