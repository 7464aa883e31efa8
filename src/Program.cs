/*
 * Reads the application settings into the shared AppState, signs the configured platform in, then
 * creates the main window and the OpenCodeFetcher that every later refresh goes through. The
 * fetcher is stored in AppState.Fetcher, where WebSocketHelper.OnMessage also finds it for pushed
 * draws. Once the window is shown, it displays the loaded history, and a background loop calls
 * PublishResults every Interval milliseconds. Closing the window sets the shared StopChecker,
 * which ends that loop.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace IntelligentPlanning
{
    internal static class Program
    {
        /// <summary>
        /// Reads the settings, signs the platform in, shows the main window and refreshes the
        /// history on a background thread every Interval milliseconds.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            // Enum.Parse throws on a name that is not defined, and the int.Parse calls below throw
            // on missing or non-numeric settings, so a bad configuration stops start-up before any
            // window opens.
            AppState.AppType = (ConfigurationStatus.AppType)Enum.Parse(typeof(ConfigurationStatus.AppType), settings["AppType"]);
            ConfigurationStatus.LotteryType lottery = (ConfigurationStatus.LotteryType)Enum.Parse(typeof(ConfigurationStatus.LotteryType), settings["Lottery"]);
            AppState.Configuration = new ConfigurationStatus(lottery);
            // Scans AppState's public fields for the PTBase whose PTName equals the Platform
            // setting; First throws if none matches.
            AppState.Platform = typeof(AppState).GetFields().Select(t => t.GetValue(null)).OfType<PTBase>().First(t => t.PTName == settings["Platform"]);
            AppState.Platform.Line = settings["PlatformLine"];
            AppState.OpenDataTimeout = int.Parse(settings["Timeout"]);
            AppState.AccountData.PTID = settings["PTID"];
            AppState.AccountData.Configuration.OpenDataUrl = settings["OpenDataUrl"];
            // LotteryMapping is read as code=value pairs split by ';', with empty entries skipped:
            // "CQSSC=1;PK10=2" maps CQSSC to 1 and PK10 to 2. A later duplicate code overwrites an
            // earlier one, and a pair without '=' throws.
            foreach (string pair in settings["LotteryMapping"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                AppState.AccountData.Configuration.LotteryMapping[pair.Split('=')[0]] = pair.Split('=')[1];
            }
            AppInfo.OpenCodeUrl = settings["OpenCodeUrl"];
            HttpHelper.CgUrl = settings["CgUrl"];
            if (AppState.AppType == ConfigurationStatus.AppType.OpenData)
            {
                AppState.LoginLotteryCodes[AppState.Platform.PTName] = LotteryHelper.GetLotteryCode(lottery);
            }
            AppState.Platform.LoginMain();

            Application.EnableVisualStyles();
            MainForm form = new MainForm();
            UiHost.MainForm = form;
            AppState.RefreshList = form.RefreshList;
            StopChecker stopChecker = new StopChecker();
            OpenCodeFetcher fetcher = new OpenCodeFetcher(stopChecker, lottery, AppState.Platform, int.Parse(settings["RequiredCount"]), int.Parse(settings["MaxCount"]));
            AppState.Fetcher = fetcher;
            if (AppState.AccountData.Configuration.LotteryMapping.ContainsKey(fetcher.Context.LotteryCode))
            {
                // The full-download question is only asked when the fetcher's lottery code is
                // mapped.
                AppState.FullDownloadRequested = MessageBox.Show("下载全部开奖数据？", form.Text, MessageBoxButtons.YesNo) == DialogResult.Yes;
            }
            int interval = int.Parse(settings["Interval"]);
            form.Shown += (sender, e) =>
            {
                form.RefreshList(fetcher.Results, lottery, fetcher.ResultCount);
                // The thread is a background one, so it cannot keep the process alive after
                // Application.Run returns; after Stop, only a publish already under way still
                // finishes.
                new Thread(() =>
                {
                    while (!stopChecker.IsStopped())
                    {
                        fetcher.PublishResults();
                        Thread.Sleep(interval);
                    }
                }) { IsBackground = true }.Start();
            };
            form.FormClosing += (sender, e) => stopChecker.Stop();
            Application.Run(form);
        }
    }
}
