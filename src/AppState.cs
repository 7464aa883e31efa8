using System.Collections.Generic;

namespace IntelligentPlanning
{
    public delegate void RefreshListDelegate(List<string> lines, ConfigurationStatus.LotteryType lottery, int resultCount);

    /// <summary>The account's settings: the open-data service and the lottery code to open-data type mapping.</summary>
    public class SCAccountData
    {
        public class ConfigurationData
        {
            public string OpenDataUrl = "";
            public Dictionary<string, string> LotteryMapping = new Dictionary<string, string>();
        }

        public ConfigurationData Configuration = new ConfigurationData();
        public string PTID = "";
    }

    /// <summary>
    /// The program's shared state, filled by Program.Main, and the platform instances that
    /// OpenCodeFetcher.FetchResults compares with.
    /// </summary>
    public static class AppState
    {
        public static ConfigurationStatus.AppType AppType = ConfigurationStatus.AppType.Normal;
        public static ConfigurationStatus Configuration;
        public static SCAccountData AccountData = new SCAccountData();
        public static RefreshListDelegate RefreshList;
        public static PTBase Platform;
        /// <summary>The program's fetcher, which pushed draws are handed to.</summary>
        internal static OpenCodeFetcher Fetcher;

        /// <summary>Draw lines queued by the main window; they replace the history on the next refresh.</summary>
        public static List<string> ImportedLines = new List<string>();
        /// <summary>PK10 issue to the date it was drawn on.</summary>
        public static Dictionary<string, string> PK10IssueDates = new Dictionary<string, string>();
        /// <summary>OpenData mode: platform PTName to the lottery code that re-logs in on it.</summary>
        public static Dictionary<string, string> LoginLotteryCodes = new Dictionary<string, string>();
        /// <summary>Timeout in milliseconds of the open-data downloads after the full download.</summary>
        public static int OpenDataTimeout = 10000;
        /// <summary>Set when the open-data service answers -1.</summary>
        public static bool OpenDataEnded;
        /// <summary>A full open-data download is asked for.</summary>
        public static bool FullDownloadRequested;
        /// <summary>The full open-data download has run.</summary>
        public static bool FullDownloadDone;
        /// <summary>Queued lines have replaced the history.</summary>
        public static bool ImportApplied;

        public static PTBase gdyl = new PTBase("GDYL", "/OldIssues/{0}");
        public static PTBase lgzx = new PTBase("LGZX", "/OldIssues/{0}");
        public static PTBase sund = new PTBase("SUND", "/sund/{0}");
        public static PTBase hryl = new PTBase("HRYL", "/api/v1/lotteries/ids={0}/history");
        public static PTBase hryl2 = new PTBase("HRYL2", "/api/v1/lotteries/ids={0}/history");
        public static PTBase xoyl = new PTBase("XOYL", "/api/v1/lotteries/ids={0}/history");
        public static PTBase fbao = new PTBase("FBAO", "/fbao/graphql");
        public static PTBase shyl = new PTBase("SHYL", "/fbao/graphql");
        public static PTBase wtyl = new PTBase("WTYL", "/fbao/graphql");
        public static PTBase sjyl = new PTBase("SJYL", "/fbao/graphql");
        public static PTBase mtyl = new PTBase("MTYL", "/fbao/graphql");
        public static PTBase ysyl = new PTBase("YSYL", "/fbao/graphql");
        public static PTBase jdyl = new PTBase("JDYL", "/fbao/graphql");
        public static PTBase jyyl = new PTBase("JYYL", "/fbao/graphql");
        public static PTBase ndyl = new PTBase("NDYL", "/fbao/graphql");
        public static PTBase hsyl = new PTBase("HSYL", "/fbao/graphql");
        public static PTBase ydyl = new PTBase("YDYL", "/fbao/graphql");
        public static PTBase qiyi = new PTBase("QIYI", "/xhui/{0}");
        public static DDYL ddyl = new DDYL("DDYL", "/xhui/{0}");
        public static PTBase tmyl = new PTBase("TMYL", "/tmyl/{0}");
        public static PTBase llyl = new PTBase("LLYL", "/tmyl/{0}");
        public static PTBase tmyl3 = new PTBase("TMYL3", "/tmyl3/{0}");
        public static PTBase dzyl = new PTBase("DZYL", "/game/history");
        public static PTBase ztyl = new PTBase("ZTYL", "/game/history");
        public static PTBase xbyl = new PTBase("XBYL", "/game/history");
        public static PTBase xlyl = new PTBase("XLYL", "/game/history");
        public static PTBase ltyl = new PTBase("LTYL", "/game/history");
        public static PTBase xb2yl = new PTBase("XB2YL", "/cyyl/{0}");
        public static V6YL v6yl = new V6YL("V6YL", "/v6/{0}");
    }
}
