/*
 * Locks on the type so warnings written from different threads append whole lines; each line
 * starts with the local time to the second.
 */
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
