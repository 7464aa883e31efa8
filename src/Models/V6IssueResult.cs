using System.Collections.Generic;
using System.Linq;
using IntelligentPlanning;

namespace Models.V6YL
{
    /// <summary>A V6 platform's draws, as its history reply and its WebSocket push send them.</summary>
    public class V6IssueResult
    {
        /// <summary>The platform's lottery id.</summary>
        public string lottery;
        public List<V6Issue> data;
    }

    public class V6Issue
    {
        public long id;
        public string periods;
        /// <summary>The drawn numbers, comma-separated.</summary>
        public string number;
        /// <summary>The block hash that an ETH lottery is drawn from.</summary>
        public string hash;

        /// <summary>
        /// The code in the history's form: an ETH lottery's is the last five digits of the block hash;
        /// SSC and 3D codes lose their commas, other groups keep them.
        /// </summary>
        public string GetOpenCode(ConfigurationStatus.LotteryGroup group, bool isNewEth)
        {
            if (isNewEth)
            {
                string digits = new string(this.hash.Where(char.IsDigit).ToArray());
                return digits.Substring(digits.Length - 5);
            }
            return group == ConfigurationStatus.LotteryGroup.GPSSC || group == ConfigurationStatus.LotteryGroup.GP3D ? this.number.Replace(",", "") : this.number;
        }
    }
}
