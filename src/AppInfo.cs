namespace IntelligentPlanning
{
    public static class AppInfo
    {
        /// <summary>Base URL of the open-data service, from the settings.</summary>
        public static string OpenCodeUrl = "";
    }
}
