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
        public static ConfigurationStatus.AppType appType_0 = ConfigurationStatus.AppType.Normal;
        public static ConfigurationStatus configurationStatus_0;
        public static SCAccountData scaccountData_0 = new SCAccountData();
        public static RefreshListDelegate refreshListDelegate_0;
        public static PTBase ptbase_0;
        /// <summary>The program's fetcher, which pushed draws are handed to.</summary>
        internal static OpenCodeFetcher openCodeFetcher_0;

        /// <summary>Draw lines queued by the main window; they replace the history on the next refresh.</summary>
        public static List<string> list_11 = new List<string>();
        /// <summary>PK10 issue to the date it was drawn on.</summary>
        public static Dictionary<string, string> dictionary_6 = new Dictionary<string, string>();
        /// <summary>OpenData mode: platform PTName to the lottery code that re-logs in on it.</summary>
        public static Dictionary<string, string> dictionary_9 = new Dictionary<string, string>();
        /// <summary>Timeout in milliseconds of the open-data downloads after the full download.</summary>
        public static int int_7 = 10000;
        /// <summary>Set when the open-data service answers -1.</summary>
        public static bool bool_7;
        /// <summary>A full open-data download is asked for.</summary>
        public static bool bool_15;
        /// <summary>The full open-data download has run.</summary>
        public static bool bool_16;
        /// <summary>Queued lines have replaced the history.</summary>
        public static bool bool_17;

        public static PTBase gdyl_0 = new PTBase("GDYL", "/OldIssues/{0}");
        public static PTBase lgzx_0 = new PTBase("LGZX", "/OldIssues/{0}");
        public static PTBase sund_0 = new PTBase("SUND", "/sund/{0}");
        public static PTBase hryl = new PTBase("HRYL", "/api/v1/lotteries/ids={0}/history");
        public static PTBase hryl2 = new PTBase("HRYL2", "/api/v1/lotteries/ids={0}/history");
        public static PTBase xoyl = new PTBase("XOYL", "/api/v1/lotteries/ids={0}/history");
        public static PTBase fbao_0 = new PTBase("FBAO", "/fbao/graphql");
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
        public static PTBase qiyi_0 = new PTBase("QIYI", "/xhui/{0}");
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
