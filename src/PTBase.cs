using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IntelligentPlanning
{
    /// <summary>
    /// One betting platform: its line (base URL, from the settings), the path of its draw
    /// history, the current issue and its session. Signing in is in PTBase.SignIn.cs.
    /// </summary>
    public partial class PTBase
    {
        public PTBase(string ptName, string indexPath)
        {
            this.PTName = ptName;
            this.IndexPath = indexPath;
        }

        public string PTName;
        /// <summary>The history path after the line; {0} is the platform's lottery id.</summary>
        public string IndexPath;
        /// <summary>The platform's base URL, set from the settings at start.</summary>
        public string Line = "";
        public string Expect = "";
        public string ExpectID = "";
        public string Prize = "";
        public string Token = "";
        public string LastCycleValue = "";
        public bool PTLoginStatus;
        /// <summary>Consecutive failed fetches; a fetcher zeroes it once it has a usable reply.</summary>
        public int FailCount;
        /// <summary>Set while the session must be renewed; a sign-in clears it.</summary>
        public bool NeedRelogin;
        public Dictionary<string, string> PrizeStorage = new Dictionary<string, string>();

        public string GetLine()
        {
            return this.Line;
        }

        public string GetIndexLine()
        {
            return this.GetLine() + "/";
        }

        public string GetIndexCode(ConfigurationStatus.LotteryType lottery)
        {
            return this.GetLine() + string.Format(this.IndexPath, this.GetBetsLotteryID(lottery));
        }

        public string GetLotteryLine(ConfigurationStatus.LotteryType lottery, bool isVR)
        {
            return this.GetLine() + (isVR ? "/vr/" : "/lottery/") + this.GetBetsLotteryID(lottery);
        }

        public string GetBetsLotteryID(ConfigurationStatus.LotteryType lottery)
        {
            return ((int)lottery).ToString();
        }

        public bool CheckLotteryIsVR(ConfigurationStatus.LotteryType lottery)
        {
            return lottery.ToString().StartsWith("VR");
        }

        /// <summary>True when the reply says the session is gone.</summary>
        public bool CheckBreakConnect(string reply)
        {
            return reply.Contains("重新登录");
        }

        /// <summary>An issue sent without its date (a short sequence number) gets today's date before it.</summary>
        public string GetAppExpect(ConfigurationStatus.LotteryType lottery, string issue)
        {
            return issue.Length <= 4 ? DateTime.Now.ToString("yyyyMMdd") + issue : issue;
        }

        /// <summary>The post data is written with ( ) for braces so that it passes string.Format.</summary>
        public string ReplacePostdataChar(string postData)
        {
            return postData.Replace("(", "{").Replace(")", "}");
        }

        /// <summary>The platform's ratio settings and special rules, or null when it refuses them.</summary>
        public DzylResponse<DzylConfig> GetBalanceTypeDicDzyl()
        {
            string text = "";
            HttpHelper.GetResponse1(ref text, this.GetLine() + "/app/config", "POST", "", this.GetLine());
            DzylResponse<DzylConfig> model = JsonConvert.DeserializeObject<DzylResponse<DzylConfig>>(text);
            return model.code == 200 ? model : null;
        }
    }

    public class DDYL : PTBase
    {
        public DDYL(string ptName, string indexPath) : base(ptName, indexPath)
        {
        }
    }

    public class V6YL : PTBase
    {
        public V6YL(string ptName, string indexPath) : base(ptName, indexPath)
        {
        }
    }
}
