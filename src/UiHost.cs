namespace IntelligentPlanning
{
    /// <summary>Holds the main window that OpenCodeFetcher refreshes.</summary>
    public static class UiHost
    {
        public static MainForm MainForm;
    }
}
