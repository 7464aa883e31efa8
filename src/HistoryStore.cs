using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IntelligentPlanning
{
    /// <summary>
    /// The OpenData mode's store of draw lines: one append-only file per lottery code in the
    /// Store folder beside the history files, each draw line stored once.
    /// </summary>
    public static class HistoryStore
    {
        private static string GetPath(string lotteryCode)
        {
            return Path.Combine(LotteryHelper.GetDataDirectory(), "Store", lotteryCode + ".txt");
        }

        /// <summary>How many lines are stored for the code, or -1 when nothing is stored yet.</summary>
        public static int GetCount(string lotteryCode)
        {
            string path = GetPath(lotteryCode);
            return File.Exists(path) ? LotteryHelper.ReadLines(path).Count : -1;
        }

        /// <summary>The newest count lines, newest first.</summary>
        public static List<string> GetLatest(string lotteryCode, int count)
        {
            string path = GetPath(lotteryCode);
            if (!File.Exists(path))
            {
                return new List<string>();
            }
            return LotteryHelper.ReadLines(path).OrderByDescending(t => t, System.StringComparer.Ordinal).Take(count).ToList();
        }

        /// <summary>Appends to the code's store the lines that it does not hold yet, each once.</summary>
        public static void Append(List<string> lines, string lotteryCode)
        {
            string path = GetPath(lotteryCode);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            HashSet<string> stored = new HashSet<string>(File.Exists(path) ? LotteryHelper.ReadLines(path) : new List<string>());
            File.AppendAllLines(path, lines.Where(stored.Add).ToList(), Encoding.UTF8);
        }
    }
}
