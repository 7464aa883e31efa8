// Stand-in for the betting platforms, the open-data service and the GraphQL service, which can't be had here.
// It serves the draws kept in DRAWS_DIR (<id>.txt, lines "issue<TAB>code") over HTTP and pushes new lines on /ws,
// both on one port of 127.0.0.1. A file <id>.status holding an HTTP status makes every request for that id fail with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using WebSocketSharp.Server;

namespace PlatformStub
{
	/// <summary>
	/// Imitates the platforms, the open-data service and the GraphQL service on one loopback port,
	/// so its replies match the real ones in shape only. Each request is routed by its path prefix,
	/// or by an id read from the body, to the draws in &lt;id&gt;.txt, sorted newest first by
	/// issue. The draws are answered in that route's JSON form; a null answer becomes 404 and an
	/// exception becomes 500. An &lt;id&gt;.status file holding a status code makes every request
	/// for that id return it instead. Open-code pages are XOR-ed with a fixed key and
	/// Base64-encoded, and a page outside the range gives -1. V6 replies are Base64 JSON whose hash
	/// joins the issue's SHA-1 and the code's digits. Every second, Poll compares a fresh snapshot
	/// of the files with the last one and broadcasts each new line on /ws; the gate lock keeps Poll
	/// and Stop from overlapping.
	/// </summary>
	public class Stub : IDisposable
	{
		class Push : WebSocketBehavior { }

		readonly HttpServer server;
		readonly string dir;
		readonly object gate = new object();
		readonly Timer timer;
		Dictionary<string, string[]> snapshot;

		Stub(int port, string drawsDir)
		{
			dir = drawsDir;
			server = new HttpServer(IPAddress.Loopback, port);
			server.OnGet += (s, e) => Handle(e);
			server.OnPost += (s, e) => Handle(e);
			server.AddWebSocketService<Push>("/ws");
			snapshot = Snapshot();
			server.Start();
			timer = new Timer(_ => Poll(), null, 1000, 1000);
		}

		public static Stub Start(int port, string drawsDir) => new Stub(port, drawsDir);

		public void Stop()
		{
			timer.Dispose();
			lock (gate) if (server.IsListening) server.Stop();
		}

		public void Dispose() => Stop();

		void Handle(HttpRequestEventArgs e)
		{
			string body = new StreamReader(e.Request.InputStream, Encoding.UTF8).ReadToEnd(), type = "application/json; charset=utf-8", text;
			int status = 200;
			try { text = Answer(e.Request.HttpMethod, e.Request.Url.AbsolutePath, body, ref status, ref type); }
			catch (Exception ex) { Console.Error.WriteLine(ex); status = 500; text = ""; }
			if (text == null) { status = 404; text = ""; }
			var bytes = Encoding.UTF8.GetBytes(text);
			e.Response.StatusCode = status;
			e.Response.ContentType = type;
			e.Response.ContentLength64 = bytes.Length;
			e.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		string Answer(string method, string path, string body, ref int status, ref string type)
		{
			var m = Regex.Match(path, @"^/(api/v1/lotteries/ids=|api/opencode/|OldIssues/|sund/|xhui/|tmyl/|tmyl3/|cyyl/|v6/)(\w+)");
			string route = m.Success ? m.Groups[1].Value.TrimEnd('/', '=') : path.Trim('/');
			string id = m.Success ? m.Groups[2].Value : route.StartsWith("app/") ? "" : Num(body, route == "graphql" ? "lottery_id" : route == "game/open_time" ? "id" : "game_id");
			object num = long.TryParse(id, out var v) ? (object)v : id;
			var statusFile = Path.Combine(dir, id + ".status");
			if (id != "" && File.Exists(statusFile))
			{
				status = int.Parse(File.ReadAllText(statusFile).Trim());
				return Ser(new { code = status, message = "status " + status });
			}
			var d = id == "" ? new List<string[]>() : Load(id);
			int n = d.Count;
			string newest = n > 0 ? d[0][0] : "", next = n > 0 ? Next(newest) : "";
			string[] newestParts = n > 0 ? d[0][1].Split(',') : null;
			var last30 = d.Take(30).ToList();
			switch (method + " " + route)
			{
				case "GET api/v1/users/id=me":
					return Ser(new { id = 1, name = "stub" });
				case "GET api/v1/lotteries/ids":
					if (path.EndsWith("/drawings")) return Ser(d.Take(1).Select(x => new { issue = x[0], opencode = x[1], next = new { issue = next } }));
					return path.EndsWith("/history") ? Ser(last30.Select(x => new { issue = x[0], opencode = x[1] })) : null;
				case "POST OldIssues":
					return OldIssues(last30, next);
				case "GET OldIssues":
					type = "text/html; charset=utf-8";
					return "<html><body><input name=\"__RequestVerificationToken\" type=\"hidden\" value=\"" + Guid.NewGuid().ToString("N")
						+ "\" /><script>var model = " + OldIssues(last30, next) + ";</script></body></html>";
				case "POST sund":
					return Ser(new { code = 0, data = last30.Select(x => new { n = x[0], o = x[1] }) });
				case "POST xhui":
					var len = Num(body, "OldIssueLength");
					return Ser(new { CurrentIssue = new { SerialNumber = next }, OldIssues = d.Take(len == "" ? 20 : int.Parse(len)).Select(x => new { SerialNumber = x[0], WinningNumber = x[1] }) });
				case "POST fbao/graphql":
					var rows = Num(body, "row_count");
					return Ser(new { data = new { LotteryGame = new { game_id = num, game_value = "",
						lottery_cycle_now = new { now_cycle_id = n + 1, now_cycle_value = next, now_cycle_count_down = 60, last_cycle_value = newest, last_cycle_game_result = newestParts, future_cycle_list = new object[0] },
						lottery_result_history = d.Take(rows == "" ? 30 : int.Parse(rows)).Select(x => new { cycle_value = x[0], game_result = x[1].Split(','), open_time = "" }) } } });
				case "POST graphql":
					if (body.Contains("lotteryDrawResultHistory"))
						return Ser(new { data = new { lottery_detail = new { lottery = new { id = num, code = "" }, draw_result_history = last30.Select((x, i) => new { cycle_id = n - i, cycle_issue = x[0], draw_result = x[1].Split(',') }) } } });
					if (body.Contains("lottery_cycle_query"))
						return Ser(new { data = new { lottery_detail = new { now_cycle = new { cycle_id = n + 1, cycle_issue = next }, last_cycle = new { cycle_id = n, cycle_issue = newest, draw_result = newestParts ?? new string[0] } } } });
					return body.Contains("heartBeat") ? Ser(new { data = new { heartBeat = new { success = true } } }) : null;
				case "GET api/opencode":
					type = "text/plain; charset=utf-8";
					int.TryParse(path.Split('/').ElementAtOrDefault(5), out var page);
					int pages = (n + 49) / 50;
					var plain = Encoding.UTF8.GetBytes(page >= 1 && page <= pages
						? Ser(new { current = page, total = pages + 1, Data = d.Skip((page - 1) * 50).Take(50).Select(x => new { issue = x[0], code = x[1] }) }) : "-1");
					var key = Encoding.UTF8.GetBytes("FASHAO");
					for (int j = 0; j < plain.Length; j++) plain[j] ^= key[j % key.Length];
					return Convert.ToBase64String(plain);
				case "GET tmyl":
					return Ser(new { content = last30.Select(x => new { numero = x[0], winNo = x[1] }) });
				case "GET tmyl3":
					return Ser(new { code = 0, data = last30.Select(x => new { issue = x[0], code = x[1].Split(',') }) });
				case "POST game/history":
					var nums = Num(body, "nums");
					var list = d.Take(nums == "" ? 30 : int.Parse(nums)).Select(x => { var p = x[1].Split(',');
						return new { bet_no = x[0], bet_open_number = x[1], begin_money = p.Length == 2 ? p[0] : "0", end_money = p.Length == 2 ? p[1] : "0" }; }).ToList();
					if (newestParts?.Length == 2) list.Insert(0, new { bet_no = next, bet_open_number = "", begin_money = "0", end_money = "0" });
					return Ser(new { code = 200, data = list });
				case "POST game/open_time":
					return Ser(new { code = 200, data = new { bet_no = next, ratio = 0.95 } });
				case "POST app/tokens_price":
					return Ser(new { code = 200, data = new { USDT = 7.1, BTC = 650000.0 } });
				case "POST app/config":
					return Ser(new { code = 200, data = new { system_config = new { systemRatio = "{\"ratios\":{\"1\":0.95,\"2\":0.9}}" }, game_special_rules = new[] { "rule" } } });
				case "GET cyyl":
					return Ser(new { success = true, items = new { openCodes = last30.Select(x => new { issueNO = x[0], openCode = x[1], lotteryID = id }), nextIssue = new { issueNO = next } } });
				case "GET v6":
					type = "text/plain; charset=utf-8";
					return B64(Ser(new { lottery = id, data = last30.Select((x, i) => Item(x, n - i)) }));
			}
			return null;
		}

		static string OldIssues(List<string[]> d, string next) => Ser(new { Current = new { GameSerialNumber = next }, UserReturnPoint = 6.5,
			OldIssues = d.Select(x => new { GameSerialNumber = x[0], GameWinningNumber = x[1] }), OddsRestrict = new { SerialNumber = next } });

		static object Item(string[] x, int position)
		{
			using (var sha = SHA1.Create())
				return new { id = position, periods = x[0], number = x[1],
					hash = "0x" + string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(x[0])).Select(b => b.ToString("x2"))) + x[1].Replace(",", "") };
		}

		void Poll()
		{
			lock (gate)
				try
				{
					if (!server.IsListening) return;
					var now = Snapshot();
					foreach (var kv in now)
					{
						var seen = new HashSet<string>(snapshot.TryGetValue(kv.Key, out var old) ? old : new string[0]);
						var d = Draws(kv.Value);
						foreach (var x in kv.Value.Where(l => !seen.Contains(l)).Select(Parse).Where(x => x != null))
							server.WebSocketServices["/ws"].Sessions.Broadcast(B64(Ser(new { lottery = Path.GetFileNameWithoutExtension(kv.Key),
								data = new[] { Item(x, d.Count - d.FindIndex(y => y[0] == x[0])) } })));
					}
					snapshot = now;
				}
				catch (Exception ex) { Console.Error.WriteLine(ex); }
		}

		Dictionary<string, string[]> Snapshot() =>
			Directory.Exists(dir) ? Directory.GetFiles(dir, "*.txt").ToDictionary(f => f, Lines) : new Dictionary<string, string[]>();

		List<string[]> Load(string id)
		{
			var file = Path.Combine(dir, id + ".txt");
			return File.Exists(file) ? Draws(Lines(file)) : new List<string[]>();
		}

		static string[] Lines(string file)
		{
			using (var r = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete), Encoding.UTF8))
				return r.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
		}

		static List<string[]> Draws(IEnumerable<string> lines) =>
			lines.Select(Parse).Where(x => x != null).OrderByDescending(x => x[0], StringComparer.Ordinal).ToList();

		static string[] Parse(string line)
		{
			var p = line.Split('\t');
			return p.Length > 1 && p[0].Trim() != "" ? new[] { p[0].Trim(), p[1].Trim() } : null;
		}

		// The issue after the given one: its trailing run of digits plus one, keeping the width ("999" -> "1000").
		static string Next(string issue)
		{
			var c = issue.ToCharArray();
			int i = c.Length - 1;
			for (; i >= 0 && c[i] >= '0' && c[i] <= '9'; i--)
			{
				if (c[i] != '9') { c[i]++; return new string(c); }
				c[i] = '0';
			}
			return issue.Substring(0, i + 1) + "1" + new string(c, i + 1, c.Length - i - 1);
		}

		static string Num(string body, string name)
		{
			var m = Regex.Match(body, @"(?<!\w)" + Regex.Escape(name) + @"[\\""\s:]*(\d+)");
			return m.Success ? m.Groups[1].Value : "";
		}

		static string Ser(object o) => JsonConvert.SerializeObject(o);

		static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
	}

	static class Program
	{
		static void Main(string[] args)
		{
			using (Stub.Start(int.Parse(args[0]), args[1]))
			{
				Console.WriteLine("PlatformStub listening on 127.0.0.1:" + args[0] + ", draws in " + args[1]);
				if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}
