using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using IntelligentPlanning;
using LotteryType = IntelligentPlanning.ConfigurationStatus.LotteryType;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the platform stand-in once, on a free port with a draws folder of its own, and puts
/// the program's shared state back before each test, as the start leaves it.
/// </summary>
public abstract class TestBase
{
    protected static readonly string DrawsDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "draws-" + Guid.NewGuid().ToString("N"))).FullName;
    protected static readonly string Url = "http://127.0.0.1:" + FreePort();
    private static readonly PlatformStub.Stub Server = PlatformStub.Stub.Start(int.Parse(Url.Split(':')[2]), DrawsDir);
    protected static readonly MainForm Form = CreateForm();

    protected TestBase()
    {
        foreach (string dir in new[] { LotteryHelper.GetDataDirectory(), DrawsDir }.Where(Directory.Exists))
        {
            foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                File.Delete(file);
            }
        }
        AppState.AppType = ConfigurationStatus.AppType.Normal;
        AppState.ImportedLines.Clear();
        AppState.PK10IssueDates.Clear();
        AppState.LoginLotteryCodes.Clear();
        AppState.OpenDataEnded = AppState.FullDownloadRequested = AppState.FullDownloadDone = AppState.ImportApplied = false;
        AppState.AccountData = new SCAccountData();
        AppState.AccountData.Configuration.OpenDataUrl = Url + "/";
        AppInfo.OpenCodeUrl = Url;
        HttpHelper.CgUrl = "";
        AppStatus.WarnMessage = "";
        AppStatus.ErrorMessages.Clear();
        LotteryHelper.NextExpect = "";
        AppState.Fetcher = null;
        UiHost.MainForm = Form;
        AppState.RefreshList = Form.RefreshList;
    }

    private static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static MainForm CreateForm()
    {
        MainForm form = null;
        ManualResetEvent ready = new ManualResetEvent(false);
        Thread thread = new Thread(() =>
        {
            form = new MainForm();
            IntPtr handle = form.Handle;
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.WaitOne();
        return form;
    }

    /// <summary>A fetcher made as the start makes it, on a signed-in platform pointed at the stand-in.</summary>
    internal static OpenCodeFetcher Fetcher(PTBase platform, LotteryType lottery, int requiredCount = 0, int maxCount = 100)
    {
        AppState.Configuration = new ConfigurationStatus(lottery);
        AppState.Platform = platform;
        platform.Line = Url;
        platform.LoginMain();
        platform.FailCount = 0;
        platform.Expect = platform.Prize = "";
        return new OpenCodeFetcher(new StopChecker(), lottery, platform, requiredCount, maxCount);
    }

    /// <summary>The n-th issue of today in this year's form, e.g. 20261215007.</summary>
    protected static string Issue(int n)
    {
        return DateTime.Now.Year + "1215" + n.ToString("000");
    }

    /// <summary>Issues first to last with SSC codes: issue n draws n,n,n,n,n (last digit).</summary>
    protected static string[] SscDraws(int first, int last)
    {
        return Enumerable.Range(first, last - first + 1).Select(n => Issue(n) + "\t" + string.Join(",", Enumerable.Repeat(n % 10, 5))).ToArray();
    }

    /// <summary>The same draws as history lines, newest first.</summary>
    protected static List<string> SscLines(int first, int last)
    {
        return SscDraws(first, last).Select(t => t.Replace(",", "")).Reverse().ToList();
    }

    /// <summary>Gives the stand-in the draws of a lottery.</summary>
    protected static void Draws(LotteryType lottery, params string[] lines)
    {
        File.WriteAllLines(Path.Combine(DrawsDir, (int)lottery + ".txt"), lines);
    }

    /// <summary>Makes the stand-in answer every request for the lottery with this HTTP status.</summary>
    protected static void Status(LotteryType lottery, int status)
    {
        File.WriteAllText(Path.Combine(DrawsDir, (int)lottery + ".status"), status.ToString());
    }

    protected static string HistoryFile(LotteryType lottery)
    {
        Directory.CreateDirectory(LotteryHelper.GetDataDirectory());
        return LotteryHelper.GetDataDirectory() + lottery + ".txt";
    }

    protected static List<string> Shown()
    {
        return (List<string>)Form.Invoke(new Func<List<string>>(() => Form.Controls.OfType<ListBox>().Single().Items.Cast<string>().ToList()));
    }
}
