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

    public static class AppInfo
    {
        /// <summary>Base URL of the open-data service, from the settings.</summary>
        public static string OpenCodeUrl = "";
    }

    public static class JsonExtensions
    {
        public static string ToJson(this object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }
    }
}

namespace WebLog
{
    /// <summary>Appends warnings to WebLog.txt beside the program.</summary>
    public static class WebLogAgent
    {
        public static void Warn(string message)
        {
            lock (typeof(WebLogAgent))
            {
                System.IO.File.AppendAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "WebLog.txt"), System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + System.Environment.NewLine);
            }
        }
    }
}
