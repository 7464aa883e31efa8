using System.Collections.Generic;

namespace IntelligentPlanning
{
    /// <summary>What the main window shows beside the history: the warning, the error list and the dzyl rates.</summary>
    public static class AppStatus
    {
        public static string WarnMessage = "";
        public static List<Models.ExecutionHistory> ErrorMessages = new List<Models.ExecutionHistory>();
        public static Dictionary<string, decimal> CurrencyExchangeRate = new Dictionary<string, decimal>();
        public static Dictionary<string, decimal> dzRatios = new Dictionary<string, decimal>();
        public static List<string> SpecialRules = new List<string>();

        public static void AddErrorMessage(Models.ExecutionHistory history)
        {
            lock (ErrorMessages)
            {
                ErrorMessages.Add(history);
            }
            WebLog.WebLogAgent.Warn(history.Type + " " + history.Message);
        }
    }
}
