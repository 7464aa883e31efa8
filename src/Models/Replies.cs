/*
 * Field-only classes that Newtonsoft.Json fills by member name, plus ExecutionHistory as the entry
 * of the error list. A field whose name stops matching its key stays null or zero without error.
 * Families sit side by side: plain issue-code pairs, GDYL and xhui issue lists, TMYL pages, DZYL
 * enveloped replies, FBAO and CG GraphQL data, then the CYYL and TMYL3 namespaces.
 */
using System.Collections.Generic;

// The platforms' replies as the fetchers read them: only the members that are read.
namespace IntelligentPlanning
{
    public class OpenCodeData
    {
        public string issue;
        public string opencode;
        /// <summary>
        /// A nested record of the same type, which Newtonsoft leaves null when the key is missing.
        /// </summary>
        public OpenCodeData next;
    }

    public class GdylOpenCode
    {
        public List<GdylOldIssue> OldIssues;
        public GdylOddsRestrict OddsRestrict;
    }

    public class GdylOldIssue
    {
        public string GameSerialNumber;
        public string GameWinningNumber;
    }

    public class GdylOddsRestrict
    {
        public string SerialNumber;
    }

    public class XhuiOpenCode
    {
        public List<OldIssue> OldIssues;
        public OldIssue CurrentIssue;
    }

    public class OldIssue
    {
        public string SerialNumber;
        public string WinningNumber;
    }

    public class TmylOpenCodeHistory
    {
        public List<TmylOpenCode> content;
    }

    public class TmylOpenCode
    {
        public string numero;
        public string winNo;
    }

    /// <summary>
    /// Envelope of the DZYL replies. GetBalanceTypeDicDzyl keeps one only when code is 200 and
    /// returns null otherwise; T fixes the shape of data.
    /// </summary>
    public class DzylResponse<T>
    {
        public int code;
        public T data;
    }

    /// <summary>
    /// A closed generic, so a list of draws deserializes through one named type.
    /// DzylOpenTimeResponse does the same for a single DzylOpenTime.
    /// </summary>
    public class DzylOpenCodeResponse : DzylResponse<List<DzylOpenCode>>
    {
    }

    public class DzylOpenCode
    {
        public string bet_no;
        public string bet_open_number;
        public string begin_money;
        public string end_money;
    }

    public class DzylOpenTimeResponse : DzylResponse<DzylOpenTime>
    {
    }

    public class DzylOpenTime
    {
        public string bet_no;
        public decimal ratio;
    }

    public class DzylConfig
    {
        public DzylSystemConfig system_config;
        public List<string> game_special_rules;
    }

    public class DzylSystemConfig
    {
        /// <summary>A JSON text holding a Models.DzSystemRatio.</summary>
        public string systemRatio;
    }
}

namespace Models
{
    /// <summary>
    /// Entry of AppStatus.ErrorMessages. AddErrorMessage adds it under a lock and logs Type and
    /// Message joined by a space.
    /// </summary>
    public class ExecutionHistory
    {
        public string Type;
        public string Message;
        public System.DateTime DateTime;
    }

    public class OpenCode
    {
        public int current;
        public int total;
        public List<OpenCodeItem> Data;
    }

    public class OpenCodeItem
    {
        public string issue;
        public string code;
    }

    public class FbaoOpenCode
    {
        public FbaoData data;
    }

    public class FbaoData
    {
        public FbaoLotteryGame LotteryGame;
    }

    public class FbaoLotteryGame
    {
        public FbaoCycleNow lottery_cycle_now;
        public List<lottery_result_history> lottery_result_history;
    }

    public class FbaoCycleNow
    {
        public string now_cycle_id;
        public string now_cycle_value;
        public string last_cycle_value;
        public List<string> last_cycle_game_result;
    }

    public class lottery_result_history
    {
        public string cycle_value;
        public List<string> game_result;
    }

    public class CgOpenCode
    {
        public CgData data;
    }

    /// <summary>
    /// Same shape as CgOpenCode: both wrap CgData, so one detail type serves both replies.
    /// </summary>
    public class CgLotteryCycle
    {
        public CgData data;
    }

    public class CgData
    {
        public CgLotteryDetail lottery_detail;
    }

    public class CgLotteryDetail
    {
        public List<CgOpenCodeDrawResultHistory> draw_result_history;
        /// <summary>
        /// The open cycle reuses the history record type.
        /// </summary>
        public CgOpenCodeDrawResultHistory now_cycle;
    }

    public class CgOpenCodeDrawResultHistory
    {
        public string cycle_id;
        public string cycle_issue;
        public List<string> draw_result;
    }

    /// <summary>
    /// Needs its own deserialization of the string in DzylSystemConfig.systemRatio, because the
    /// config reply carries it as text rather than as a nested object.
    /// </summary>
    public class DzSystemRatio
    {
        public Dictionary<string, decimal> ratios;
    }
}

namespace Models.CYYL
{
    /// <summary>
    /// T fixes the type of items, which sit beside the success flag.
    /// </summary>
    public class CyResult<T>
    {
        public bool success;
        public T items;
    }

    public class CyIssue
    {
        public List<CyOpenCode> openCodes;
        public CyOpenCode nextIssue;
    }

    public class CyOpenCode
    {
        public string issueNO;
        public string openCode;
        public string lotteryID;
    }
}

namespace Models.TMYL3
{
    public class Tm3ResponseBase<T>
    {
        public T data;
    }

    public class Tm3OpenCodeData
    {
        public string issue;
        public List<string> code;
    }
}
