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
            AppState.appType_0 = (ConfigurationStatus.AppType)Enum.Parse(typeof(ConfigurationStatus.AppType), settings["AppType"]);
            ConfigurationStatus.LotteryType lottery = (ConfigurationStatus.LotteryType)Enum.Parse(typeof(ConfigurationStatus.LotteryType), settings["Lottery"]);
            AppState.configurationStatus_0 = new ConfigurationStatus(lottery);
            AppState.ptbase_0 = typeof(AppState).GetFields().Select(t => t.GetValue(null)).OfType<PTBase>().First(t => t.PTName == settings["Platform"]);
            AppState.ptbase_0.Line = settings["PlatformLine"];
            AppState.int_7 = int.Parse(settings["Timeout"]);
            AppState.scaccountData_0.PTID = settings["PTID"];
            AppState.scaccountData_0.Configuration.OpenDataUrl = settings["OpenDataUrl"];
            foreach (string pair in settings["LotteryMapping"].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                AppState.scaccountData_0.Configuration.LotteryMapping[pair.Split('=')[0]] = pair.Split('=')[1];
            }
            AppInfo.OpenCodeUrl = settings["OpenCodeUrl"];
            HttpHelper.CgUrl = settings["CgUrl"];
            if (AppState.appType_0 == ConfigurationStatus.AppType.OpenData)
            {
                AppState.dictionary_9[AppState.ptbase_0.PTName] = LotteryHelper.GetLotteryCode(lottery);
            }
            AppState.ptbase_0.LoginMain();

            Application.EnableVisualStyles();
            MainForm form = new MainForm();
            UiHost.form_0 = form;
            AppState.refreshListDelegate_0 = form.RefreshList;
            StopChecker stopChecker = new StopChecker();
            OpenCodeFetcher fetcher = new OpenCodeFetcher(stopChecker, lottery, AppState.ptbase_0, int.Parse(settings["RequiredCount"]), int.Parse(settings["MaxCount"]));
            AppState.openCodeFetcher_0 = fetcher;
            if (AppState.scaccountData_0.Configuration.LotteryMapping.ContainsKey(fetcher.Context.LotteryCode))
            {
                AppState.bool_15 = MessageBox.Show("下载全部开奖数据？", form.Text, MessageBoxButtons.YesNo) == DialogResult.Yes;
            }
            int interval = int.Parse(settings["Interval"]);
            form.Shown += (sender, e) =>
            {
                form.RefreshList(fetcher.Results, lottery, fetcher.ResultCount);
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
