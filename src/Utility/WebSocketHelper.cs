/*
 * Opens a WebSocket to the platform line and runs a background thread that joins each incoming
 * message's frames and hands text messages to OnMessage. OnMessage decodes the Base64 JSON and
 * drops it unless AppState.Fetcher exists and the message names that fetcher's lottery. The socket
 * field is shared, so IsConnected can report its state; failures in connecting or receiving are
 * written to WebLog and end that attempt.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using IntelligentPlanning;
using Models.V6YL;

namespace Utility
{
    /// <summary>
    /// The V6 platform's push: a WebSocket at the platform line's /ws that sends each new draw.
    /// Each draw of the program's lottery is handed to the program's OpenCodeFetcher.SetOpenCode.
    /// </summary>
    public static class WebSocketHelper
    {
        private static ClientWebSocket socket;

        public static bool IsConnected()
        {
            return socket != null && socket.State == WebSocketState.Open;
        }

        /// <summary>Connects and starts receiving; a failure is only logged, never thrown.</summary>
        public static void Start(string line)
        {
            try
            {
                ClientWebSocket client = new ClientWebSocket();
                client.ConnectAsync(new Uri("ws" + line.Substring(4) + "/ws"), CancellationToken.None).Wait(10000);
                socket = client;
                new Thread(() => Receive(client)) { IsBackground = true }.Start();
            }
            catch (Exception ex)
            {
                WebLog.WebLogAgent.Warn("WebSocket连接失败 " + ex.Message);
            }
        }

        private static void Receive(ClientWebSocket client)
        {
            byte[] buffer = new byte[8192];
            try
            {
                while (client.State == WebSocketState.Open)
                {
                    // A message may arrive in several frames, each read into the 8 KB buffer and
                    // appended until EndOfMessage; binary messages are then dropped.
                    MemoryStream message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = client.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
                        message.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Text)
                    {
                        OnMessage(Encoding.UTF8.GetString(message.ToArray()));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any receive error ends this thread, including an exception thrown from
                // OnMessage; nothing here reconnects.
                WebLog.WebLogAgent.Warn("WebSocket接收失败 " + ex.Message);
            }
        }

        internal static void OnMessage(string message)
        {
            OpenCodeFetcher fetcher = AppState.Fetcher;
            V6IssueResult result = V6Helper.DecodeResult<V6IssueResult>(message);
            if (fetcher == null || result.lottery != fetcher.Platform.GetBetsLotteryID(fetcher.Lottery))
            {
                return;
            }
            ConfigurationStatus.LotteryInfo lottery = AppState.Configuration.Lottery;
            foreach (V6Issue item in result.data)
            {
                // Dashes are removed from the issue, so "123-045" is passed on as "123045".
                fetcher.SetOpenCode(V6Helper.FormatExpect(item.periods) + "\t" + item.GetOpenCode(lottery.Group, lottery.Type == ConfigurationStatus.LotteryType.NEWETHLFFC));
            }
        }
    }
}
