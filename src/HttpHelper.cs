using System.IO;
using System.Net;
using System.Text;

namespace IntelligentPlanning
{
    /// <summary>
    /// HTTP requests to the platforms. Both calls return the status; a 401 or 417 reply is
    /// returned with its body, while other failures throw WebException as HttpWebRequest does.
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>Base URL of the GraphQL service; empty when it is not set.</summary>
        public static string CgUrl = "";

        /// <summary>Sends postData as a form.</summary>
        public static HttpStatusCode GetResponse(ref string text, string url, string method, string postData, string referer, int timeout = 10000)
        {
            return Send(ref text, url, method, postData, referer, timeout, "application/x-www-form-urlencoded");
        }

        /// <summary>Sends postData as JSON.</summary>
        public static HttpStatusCode GetResponse1(ref string text, string url, string method, string postData, string referer, int timeout = 10000)
        {
            return Send(ref text, url, method, postData, referer, timeout, "application/json");
        }

        private static HttpStatusCode Send(ref string text, string url, string method, string postData, string referer, int timeout, string contentType)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Referer = referer;
            request.Timeout = timeout;
            request.ServicePoint.Expect100Continue = false;
            if (method == "POST")
            {
                byte[] body = Encoding.UTF8.GetBytes(postData);
                request.ContentType = contentType;
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse error && (error.StatusCode == HttpStatusCode.Unauthorized || error.StatusCode == HttpStatusCode.ExpectationFailed))
            {
                response = error;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                text = reader.ReadToEnd();
                return response.StatusCode;
            }
        }
    }
}
