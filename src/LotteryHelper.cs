using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace IntelligentPlanning
{
    /// <summary>
    /// Shared helpers for lottery names, issue numbers, draw codes and the history files.
    /// </summary>
    public static class LotteryHelper
    {
        /// <summary>The issue that the platform opens next, as last read by a fetcher.</summary>
        public static string NextExpect = "";

        private static readonly Dictionary<ConfigurationStatus.LotteryType, string> LotteryNames = new Dictionary<ConfigurationStatus.LotteryType, string>
        {
            { ConfigurationStatus.LotteryType.CQSSC, "重庆时时彩" },
            { ConfigurationStatus.LotteryType.GD11X5, "广东11选5" },
            { ConfigurationStatus.LotteryType.PK10, "北京PK10" },
            { ConfigurationStatus.LotteryType.FC3D, "福彩3D" },
            { ConfigurationStatus.LotteryType.VRPK10, "VR赛车" },
            { ConfigurationStatus.LotteryType.BTCUPDOWN, "比特币涨跌" },
            { ConfigurationStatus.LotteryType.BNBTCUPDOWN, "币安比特币" },
            { ConfigurationStatus.LotteryType.NEWETHLFFC, "以太坊分分彩" }
        };

        /// <summary>Reads the non-empty lines of a history file.</summary>
        public static List<string> ReadLines(string path)
        {
            return File.ReadAllLines(path, Encoding.UTF8).Where(t => t.Trim() != "").ToList();
        }

        /// <summary>Writes the lines to a history file, replacing it.</summary>
        public static void WriteLines(string path, List<string> lines)
        {
            File.WriteAllLines(path, lines, Encoding.UTF8);
        }

        /// <summary>The folder of the history files, ending in a separator.</summary>
        public static string GetDataDirectory()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpenCode") + Path.DirectorySeparatorChar;
        }

        /// <summary>A copy of the queued lines, so the queue can be cleared afterwards.</summary>
        public static List<string> CopyLines(List<string> lines)
        {
            return new List<string>(lines);
        }

        /// <summary>Brings the separators of a raw winning number to commas: '1 2 3' or '1|2|3' become '1,2,3'.</summary>
        public static string NormalizeSeparators(string code)
        {
            return Regex.Replace(code.Trim(), "[ |]+", ",");
        }

        /// <summary>True when the code holds digits only.</summary>
        public static bool IsDigits(string code)
        {
            return code.All(char.IsDigit);
        }

        /// <summary>The keys of a dictionary as a list.</summary>
        public static List<T> GetKeys<T>(Dictionary<T, string> dictionary)
        {
            return dictionary.Keys.ToList();
        }

        /// <summary>Reverses the open-data service's encoding: Base64 of the text XOR-ed with the key's bytes.</summary>
        public static string DecodeOpenData(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= keyBytes[i % keyBytes.Length];
            }
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>The text between start and end, searched from index; "" when either marker is absent.</summary>
        public static string GetTextBetween(string text, string start, string end, int index)
        {
            int begin = text.IndexOf(start, Math.Max(index, 0), StringComparison.Ordinal);
            if (begin < 0)
            {
                return "";
            }
            begin += start.Length;
            int finish = text.IndexOf(end, begin, StringComparison.Ordinal);
            return finish < 0 ? "" : text.Substring(begin, finish - begin);
        }

        /// <summary>The issue after the given one: its trailing number plus one, width kept ('20261215009' gives '20261215010').</summary>
        public static string GetNextIssue(string issue, string lotteryCode)
        {
            Match match = Regex.Match(issue ?? "", "(\\d+)$");
            if (!match.Success)
            {
                return issue;
            }
            string next = (long.Parse(match.Value) + 1).ToString().PadLeft(match.Length, '0');
            return issue.Substring(0, match.Index) + next;
        }

        public static string GetLotteryName(ConfigurationStatus.LotteryType lottery)
        {
            return LotteryNames[lottery];
        }

        public static string GetLotteryCode(ConfigurationStatus.LotteryType lottery)
        {
            return lottery.ToString();
        }

        /// <summary>The platform's issue in the history's form, without dashes.</summary>
        public static string FormatExpect(string issue, ConfigurationStatus.LotteryType lottery)
        {
            return issue.Replace("-", "");
        }

        /// <summary>SSC and 3D codes lose their separators; other groups keep them.</summary>
        public static string FormatCode(string code, ConfigurationStatus.LotteryType lottery)
        {
            ConfigurationStatus.LotteryGroup group = GetLotteryGroup(GetLotteryName(lottery), GetLotteryCode(lottery));
            return group == ConfigurationStatus.LotteryGroup.GPSSC || group == ConfigurationStatus.LotteryGroup.GP3D ? code.Replace(",", "") : code;
        }

        /// <summary>11选5 numbers as two digits with commas: '1,2,3,4,5' gives '01,02,03,04,05'.</summary>
        public static string Format11X5Code(string code)
        {
            return string.Join(",", code.Split(',').Select(t => int.Parse(t).ToString("00")));
        }

        /// <summary>PK10 numbers without padding, with commas: ten numbers give 20 characters.</summary>
        public static string FormatPK10Code(string code)
        {
            return string.Join(",", code.Split(',').Select(t => int.Parse(t).ToString()));
        }

        /// <summary>The history lines as dictionary keys.</summary>
        public static Dictionary<string, string> ToLineDictionary(List<string> lines)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (string line in lines)
            {
                dictionary[line] = "";
            }
            return dictionary;
        }

        /// <summary>The lottery group from its name and code.</summary>
        public static ConfigurationStatus.LotteryGroup GetLotteryGroup(string name, string code)
        {
            if (name.Contains("涨跌") || code.EndsWith("UPDOWN"))
            {
                return ConfigurationStatus.LotteryGroup.UpDown;
            }
            if (name.Contains("11选5"))
            {
                return ConfigurationStatus.LotteryGroup.GP11X5;
            }
            if (new[] { "PK10", "飞艇", "赛车", "游泳", "快艇" }.Any(name.Contains))
            {
                return ConfigurationStatus.LotteryGroup.GPPK10;
            }
            if (name.Contains("PK6"))
            {
                return ConfigurationStatus.LotteryGroup.PK6;
            }
            return name.Contains("3D") ? ConfigurationStatus.LotteryGroup.GP3D : ConfigurationStatus.LotteryGroup.GPSSC;
        }
    }
}
