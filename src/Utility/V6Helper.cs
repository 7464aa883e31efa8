using System;
using System.Text;
using Newtonsoft.Json;

namespace Utility
{
    /// <summary>The V6 platforms send their JSON as Base64 text.</summary>
    public static class V6Helper
    {
        public static T DecodeResult<T>(string body)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Convert.FromBase64String(body)));
        }

        /// <summary>The issue in the history's form, without dashes.</summary>
        public static string FormatExpect(string periods)
        {
            return periods.Replace("-", "");
        }
    }
}
