/*
 * Keeps the draw history of one lottery on one platform and refreshes it when asked. FetchResults
 * picks a fetcher by comparing Platform with shared AppState instances. Each fetcher downloads
 * recent draws and turns them into 'issue<TAB>code' lines. It collects lines newest first until
 * one matches the stored history, then AppendResults adds them, after CheckResetNeeded may have
 * cleared a stale history. FetchAndSave sorts Results newest first, trims it to MaxCount, updates
 * LastIssue and saves to HistoryStore in OpenData mode or to the text file otherwise;
 * PublishResults then passes Results to the main form.
 */
using System;
using System.Net;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Management;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Models.TMYL3;
using System.Runtime.Remoting.Messaging;
using System.Text.RegularExpressions;
using IntelligentPlanning;
using System.Web.UI.WebControls;
using Microsoft.VisualBasic;

/// <summary>
/// One instance serves a single lottery on a single platform. Its Results list is handed to the UI
/// refresh delegate as is, and every fetch mutates it in place.
/// </summary>
internal class OpenCodeFetcher
{
	/// <summary>
	/// Stores the arguments and builds a fresh FetchContext before calling Initialize, because
	/// Initialize reads both Lottery and Context.
	/// </summary>
	public OpenCodeFetcher(StopChecker stopChecker, IntelligentPlanning.ConfigurationStatus.LotteryType lottery, PTBase platform, int requiredCount, int maxCount)
	{
		this.stopChecker = stopChecker;
		this.Lottery = lottery;
		this.RequiredCount = requiredCount;
		this.MaxCount = maxCount;
		this.Platform = platform;
		// Context must exist before Initialize runs, since Initialize writes the directory, code,
		// path and name into it.
		this.Context = new OpenCodeFetcher.FetchContext();
		this.Initialize();
	}

	/// <summary>
	/// Holds the paths and names derived from Lottery in Initialize, plus per-fetch counters that
	/// each platform fetcher resets at its start.
	/// </summary>
	public OpenCodeFetcher.FetchContext Context;

	public IntelligentPlanning.ConfigurationStatus.LotteryType Lottery;

	public PTBase Platform;

	/// <summary>
	/// Consulted through IsStopped when a fetcher reaches a line already in history. The fetch then
	/// counts as a success if IsStopped is false, or if at least one new line was collected before
	/// the match.
	/// </summary>
	private StopChecker stopChecker;

	/// <summary>
	/// Only Reset writes this flag in this class, setting it to false.
	/// </summary>
	public bool IsDirty = false;

	/// <summary>
	/// -1 means the count is not known yet. In OpenData mode it starts from
	/// HistoryStore.GetCount. AppendResults raises it by one per appended line, and
	/// CheckResetNeeded sets it to 0 when it clears history. The UI refresh receives this value
	/// alongside Results.
	/// </summary>
	public int ResultCount = -1;

	/// <summary>
	/// When non-zero, a fetch that never meets known history and collects at least this many lines
	/// clears the whole history first. 0 disables that reset entirely.
	/// </summary>
	public int RequiredCount = 0;

	/// <summary>
	/// Upper bound applied to Results after each successful fetch. For example, 120 lines with
	/// MaxCount 100 leave the newest 100.
	/// </summary>
	public int MaxCount = 0;

	/// <summary>
	/// Draw lines in 'issue&lt;TAB&gt;code' form; for lottery code PK10, FormatIssueLine puts a
	/// date prefix before the issue. After FetchAndSave the list is newest first, which
	/// GetLatestIssue and UpdateLastIssue rely on when reading index 0.
	/// </summary>
	public List<string> Results = new List<string>();

	/// <summary>
	/// Lines appended by the current fetch only. It is cleared at the start of FetchAndSave, and in
	/// OpenData mode it is what gets written to HistoryStore.
	/// </summary>
	public List<string> NewResults = new List<string>();

	/// <summary>
	/// Issue of the newest line after GetNextIssue. It is only updated in OpenData mode and cleared
	/// by Reset.
	/// </summary>
	public string LastIssue = "";

    /// <summary>
    /// Page requested next by GetOpenData. Each response sets it to the server's current value + 1,
    /// and FetchResults resets it to 1 after a full download.
    /// </summary>
    public int DownLoadCount { get; set; } = 1;

    /// <summary>
    /// Sent in the open-data URL just before the page number. It starts at 2000 and is replaced by
    /// the response's total field. Paging stops once DownLoadCount equals it.
    /// </summary>
    public int DownLoadTotal { get; set; } = 2000;

    /// <summary>
    /// Read from the account configuration on every call, so a changed URL is picked up by the next
    /// fetch.
    /// </summary>
    public static string GetOpenDataBaseUrl()
	{
		return AppState.AccountData.Configuration.OpenDataUrl;
	}

	/// <summary>
	/// Base URL with a fixed handler name appended.
	/// </summary>
	public static string GetOpenDataApiUrl()
	{
        return GetOpenDataBaseUrl() + "TUHAOPLUS.ashx";
	}

	/// <summary>
	/// Fills Context from Lottery, makes sure the data directory exists, then loads history. In
	/// OpenData mode HistoryStore is the source of truth. When the store reports -1, the text file
	/// is imported into it once in ascending order; otherwise only GetLatest with 10 is loaded.
	/// Other modes simply read the text file if it exists.
	/// </summary>
	public void Initialize()
	{
		// Context fields are filled before the file path is built, because the path concatenates
		// DataDirectory and LotteryCode.
		this.Context.DataDirectory = LotteryHelper.GetDataDirectory();
		this.Context.LotteryCode = LotteryHelper.GetLotteryCode(this.Lottery);
		// Plain concatenation: with lottery code X the file is DataDirectory followed by 'X.txt'.
		this.Context.DataFilePath = this.Context.DataDirectory + this.Context.LotteryCode + ".txt";
		this.Context.LotteryName = LotteryHelper.GetLotteryName(this.Lottery);
		if (!Directory.Exists(this.Context.DataDirectory))
		{
			Directory.CreateDirectory(this.Context.DataDirectory);
		}
		if (AppState.AppType == IntelligentPlanning.ConfigurationStatus.AppType.OpenData)
        {
            // The code treats -1 from GetCount as 'nothing stored for this code yet', which
            // selects the import branch below.
            this.ResultCount = HistoryStore.GetCount(this.Context.LotteryCode);
			if (this.ResultCount == -1)
			{
				if (File.Exists(this.Context.DataFilePath))
				{
					// The whole file is read into Results here. Unlike the store branch, this
					// import keeps every line.
					this.Results = LotteryHelper.ReadLines(this.Context.DataFilePath);

                    // Sorted ascending before saving, so the store receives the oldest line first.
                    // FetchAndSave sorts NewResults the same way before its own store write.
                    this.Results.Sort();
                    HistoryStore.Append(this.Results, this.Context.LotteryCode);
                    this.ResultCount = this.Results.Count;
				}
				else
				{
					// Creates the file so the next start takes the import branch. ResultCount
					// stays -1 in this case.
					File.Create(this.Context.DataFilePath).Dispose();
				}
			}
			else
			{
				// Only the slice returned by GetLatest with 10 is held in memory, while
				// ResultCount keeps the store's full count. So ResultCount can be larger than
				// Results.Count.
				this.Results = HistoryStore.GetLatest(this.Context.LotteryCode, 10);
			}
		}
		else if (File.Exists(this.Context.DataFilePath))
		{
			this.Results = LotteryHelper.ReadLines(this.Context.DataFilePath);
		}
	}

	/// <summary>
	/// Returns whatever FetchAndSave returns, and refreshes the form only on success.
	/// </summary>
	public bool PublishResults()
	{
		if (this.FetchAndSave())
		{
			// Invoke runs the delegate on the form's UI thread and blocks this thread until the
			// delegate returns. The form receives the live Results list, not a copy made here.
			UiHost.MainForm.Invoke(AppState.RefreshList, new object[]
			{
				this.Results,
				this.Lottery,
				this.ResultCount
			});
			return true;
		}
		return false;
	}

	/// <summary>
	/// Clears NewResults, fetches, then normalizes Results. Sort followed by Reverse yields
	/// descending string order, which puts the newest issue first as long as issue strings order by
	/// time. Any exception from fetching, sorting or persisting is swallowed and reported as false.
	/// </summary>
	public bool FetchAndSave()
	{
		try
		{
			// Cleared before the fetch so NewResults holds only what this call appends, which the
			// store write below depends on.
			this.NewResults.Clear();
			if (this.FetchResults())
			{
				this.Results.Sort();
				this.Results.Reverse();
				// Removes from the tail, i.e. the oldest lines, iterating backwards so the indices
				// stay valid. For example, Count 120 with MaxCount 100 removes indices 119 down to
				// 100.
				if (this.Results.Count > this.MaxCount)
				{
					for (int i = this.Results.Count - 1; i >= this.MaxCount; i--)
					{
						this.Results.RemoveAt(i);
					}
				}
				// Must follow the sort so that Results[0] is the newest line.
				this.UpdateLastIssue();
				if (AppState.AppType == IntelligentPlanning.ConfigurationStatus.AppType.OpenData)
                {
					// Only newly appended lines go to the store. Results is then reloaded through
					// GetLatest with 10, replacing the trimmed list.
					if (this.NewResults.Count > 0)
					{
						this.NewResults.Sort();
						HistoryStore.Append(this.NewResults, this.Context.LotteryCode);
						this.Results = HistoryStore.GetLatest(this.Context.LotteryCode, 10);
					}
				}
				else
				{
					// Outside OpenData mode the whole trimmed list is rewritten to the file on
					// every successful fetch, even when nothing new was found.
					LotteryHelper.WriteLines(this.Context.DataFilePath, this.Results);
				}
				return true;
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Returns true when the chosen source reports success. Lines queued in AppState.ImportedLines take
	/// priority over any network request. Otherwise, with a logged-in platform, the platform
	/// instance selects the fetcher. Without a login, non-OpenData apps return true without
	/// fetching and OpenData apps return false.
	/// </summary>
	public bool FetchResults()
	{
		if (AppState.ImportedLines.Count > 0)
		{
			// The queued lines replace Results wholesale. NewResults stays empty, so in OpenData
			// mode these lines are not written to HistoryStore, while other modes save them to the
			// file.
			this.Results = LotteryHelper.CopyLines(AppState.ImportedLines);
			AppState.ImportedLines.Clear();
			// The queue is emptied before returning, so the same lines are not applied twice.
			AppState.ImportApplied = true;
			return true;
		}
		else
		{
            if (this.Platform.PTLoginStatus)
            {
                int lotteryId = 0;
                try
                {
                    // A lottery id that cannot be converted leaves lotteryId at 0 instead of
                    // aborting the fetch.
                    lotteryId = Convert.ToInt32(this.Platform.GetBetsLotteryID(this.Lottery));
                }
                catch
                {
                }

                // Lottery names containing '涨跌' try CgCrawl first. On failure, control falls
                // through to the platform checks below instead of returning false.
                if (AppState.Configuration.Lottery.Name.Contains("涨跌"))
                {
                    if (CgCrawl()) return true;
                }
                
                // UpDown-group lotteries on these four platforms use ZtCgCrawl. If it fails, the
                // rest of this else-if chain is skipped and the method returns false, so
                // dzyl_opencode below is reached for these platforms only with other lottery
                // groups.
                if (AppState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.UpDown && 
                    (this.Platform == AppState.ztyl || this.Platform == AppState.xbyl || this.Platform == AppState.xlyl
                    || this.Platform == AppState.ltyl))
                {
                    if (ZtCgCrawl()) return true;
                }
                else if (this.Platform == AppState.gdyl)
                {
					// VR lotteries on this platform use a separate fetcher that performs its own
					// VR login first.
					if (this.Platform.CheckLotteryIsVR(this.Lottery))
                    {
						if (this.FetchGdylVrResults(lotteryId))
                        {
                            return true;
                        }
                    }
                    else
                    {
						if (this.FetchGdylResults(lotteryId))
                        {
                            return true;
                        }
                    }
                }
                else if (this.Platform == AppState.sund)
				{
				// Its result decides this branch; a failure falls through to the final false.
				if (this.FetchSundResults(lotteryId))
					{
						return true;
					}
                }
                else if (this.Platform == AppState.hryl ||
					this.Platform == AppState.hryl2 ||
					this.Platform == AppState.xoyl)
                {
                    // These three platform instances share one JSON fetcher.
                    if (fdyl_opencode(lotteryId))
                    {
                        return true;
                    }
                }
				else if (this.Platform == AppState.fbao ||
					this.Platform == AppState.shyl ||
					this.Platform == AppState.wtyl ||
					this.Platform == AppState.sjyl ||
					this.Platform == AppState.mtyl   ||
					this.Platform == AppState.ysyl ||
					this.Platform == AppState.jdyl ||
					this.Platform == AppState.jyyl ||
					this.Platform == AppState.ndyl ||
					this.Platform == AppState.hsyl ||
					this.Platform == AppState.ydyl)
                {
					// A set FullDownloadRequested runs a full open-data download before the normal fetch.
					// GetOpenData is called every second while it reports that pages remain. Then
					// FullDownloadDone switches later downloads to the configured timeout, the paging state
					// is reset, and Results is cleared before FetchFbaoResults runs.
					if (AppState.FullDownloadRequested)
					{
                        while (GetOpenData(GetOpenDataBaseUrl(), GetOpenDataApiUrl()))
                        {
                            Thread.Sleep(1000);
                        }
						AppState.FullDownloadRequested = false;
						AppState.FullDownloadDone = true;
                        this.DownLoadCount = 1;
                        this.DownLoadTotal = 2000;
						Results.Clear();
					}
					if (this.FetchFbaoResults(lotteryId))
					{
						return true;
					}
				}
                else if (this.Platform is DDYL || this.Platform == AppState.qiyi)
                {
                    // DDYL is matched by type, so any DDYL instance takes this branch, not just
                    // one shared instance.
                    if (this.FetchXhuiResults(lotteryId))
                    {
                        return true;
                    }
                }
                else if (this.Platform == AppState.lgzx)
                {
					if (this.Platform.CheckLotteryIsVR(this.Lottery))
					{
						if (this.FetchLgzxVrResults(lotteryId))
						{
							return true;
						}
					}
					else if (this.FetchLgzxResults(lotteryId))
					{
						return true;
					}
                }
                else if (this.Platform == AppState.tmyl || this.Platform == AppState.llyl)
                {
					// From here on each branch returns the fetcher's result directly.
					return this.tmyl_opencode(lotteryId);
                }
                else if (this.Platform == AppState.tmyl3)
                {
					return this.tmyl3_opencode(lotteryId);
                }
				else if (this.Platform == AppState.dzyl ||
					this.Platform == AppState.ztyl ||
					this.Platform == AppState.xbyl ||
					this.Platform == AppState.xlyl ||
					this.Platform == AppState.ltyl)
				{
					return dzyl_opencode(lotteryId);
				}
				else if (this.Platform is V6YL)
				{
					return v6yl_opencode(lotteryId);
				}
                else if (this.Platform == AppState.xb2yl)
                {
                    // This platform uses the fetcher that normalizes issue numbers with a year
                    // prefix.
                    return cyyl_opencode(lotteryId);
                }
				
            }
			else if (AppState.AppType != IntelligentPlanning.ConfigurationStatus.AppType.OpenData)
			{
				return true;
			}
			return false;
		}
	}

    /// <summary>
    /// Returns the text before the first tab of Results[0], or "" when the list is empty. For PK10
    /// lines this includes the date prefix added by FormatIssueLine.
    /// </summary>
    public string GetLatestIssue()
    {
        return Results.Count > 0 ? Results[0].Split('\t')[0] : "";
    }

    /// <summary>
    /// Clears only the flag and LastIssue; Results and the counters are left untouched.
    /// </summary>
    public void Reset()
	{
		this.IsDirty = false;
		this.LastIssue = "";
	}

	/// <summary>
	/// Makes three GETs with indexLine: a user request, the lottery drawings request, and the index
	/// code URL. The drawings response only sets the next issue, from next.issue of its first
	/// entry. The index code response is the draw history and is scanned newest first.
	/// </summary>
	private bool fdyl_opencode(int lotteryId)
    {
        bool flag = false;
        this.Context.AddedCount = 0;
        this.Context.ScannedCount = 0;
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        string text = string.Empty;
        try
        {
            string indexLine = this.Platform.GetIndexLine();
            string line = this.Platform.GetLine();
            string requestURI = line + $"/api/v1/users/id=me";
            HttpHelper.GetResponse1(ref text, requestURI, "GET", "", indexLine);

            string indexCode = this.Platform.GetIndexCode(this.Lottery);

            requestURI = line + $"/api/v1/lotteries/ids={this.Platform.GetBetsLotteryID(this.Lottery)}/drawings";
            HttpHelper.GetResponse1(ref text, requestURI, "GET", "", indexLine);

            var resultData = JsonConvert.DeserializeObject<List<OpenCodeData>>(text);                
            var firstInfo = resultData.FirstOrDefault();
            // An empty drawings list makes firstInfo null. The member access then throws into the
            // general catch, and the fetch returns false.
            if (!string.IsNullOrEmpty(firstInfo.opencode))
            {
                this.Platform.Expect = resultData.FirstOrDefault().next.issue;
                LotteryHelper.NextExpect = this.Platform.Expect;
            }
            
            HttpHelper.GetResponse1(ref text, indexCode, "GET", "", indexLine);

            var result = JsonConvert.DeserializeObject<List<OpenCodeData>>(text);
            
            // Issues are ordered descending as strings, so the scan meets the newest draw first
            // and can stop at the first stored one.
            var codeList = result.OrderByDescending(t => t.issue);
            // Every fetcher zeroes Platform.FailCount once it has a response it can use.
            this.Platform.FailCount = 0;
            // The history dictionary is looked up with the whole formatted line, so a stored line
            // matches only when both issue and code are identical.
            Dictionary<string, string> dictionary2 = LotteryHelper.ToLineDictionary(this.Results);
            bool flag2 = true;
            foreach (OpenCodeData item in codeList)
            {
                // Draws without a code yet are skipped and do not count toward ScannedCount.
                if (item.opencode == null)
                {
                    continue;
                }
                this.Context.ScannedCount++;
                // Commas are stripped by default, e.g. '1,2,3,4,5' becomes '12345'. Codes for
                // 11选5, PK10, 飞艇 and the PK6 group keep their separators.
                string text2 = item.opencode.Replace(",", string.Empty);
                if (this.Context.LotteryName.Contains("11选5"))
                {
                    text2 = item.opencode;
                }

                if (this.Context.LotteryName.Contains("PK10") ||
                    this.Context.LotteryName.Contains("飞艇") ||
                    AppState.Configuration.Lottery.Group == IntelligentPlanning.ConfigurationStatus.LotteryGroup.PK6)
                {
                    text2 = item.opencode;
                }

                // The line is built in the same shape as stored lines and passed through
                // FormatIssueLine, so the history lookup can match it.
                string text3 = item.issue + "\t" + text2;
                text3 = this.FormatIssueLine(text3);

                if (dictionary2.ContainsKey(text3))
                {
                    // The first known line ends the scan. Success then needs IsStopped to be false
                    // or at least one new line collected before it. Clearing flag2 skips
                    // CheckResetNeeded, because history still overlaps.
                    flag = (!this.stopChecker.IsStopped() || dictionary.Count > 0);
                    flag2 = false;
                    break;
                }
                if (!dictionary.ContainsKey(text3))
                {
                    dictionary[text3] = string.Empty;
                    this.Context.AddedCount++;
                }
            }
            // Reached only when the scan never met known history. A reset may then clear history
            // and force the result to true.
            if (flag2)
            {
                this.CheckResetNeeded(dictionary, ref flag);
            }
        }
        catch (WebException ex)
        {
            // A 403 produces a fixed message. Any other WebException reports its status code,
            // which is blank when there is no response, such as a timeout. Both cases add an error
            // entry and set the warning.
            if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
            {
                string text4 = "平台开奖返回403，请联系平台客服确认。";
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text4, DateTime = DateTime.Now});
                IntelligentPlanning.AppStatus.WarnMessage = text4;
            }
            else
            {
                string text5 = string.Format("平台开奖返回{0}，网路环境不佳。", ((HttpWebResponse)ex.Response)?.StatusCode);
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text5, DateTime = DateTime.Now});
                IntelligentPlanning.AppStatus.WarnMessage = text5;
            }
        }
        catch (Exception)
        {
        }
        // Runs after success and failure alike. When flag is false nothing is appended, so lines
        // gathered before a failure are dropped.
        this.AppendResults(flag, dictionary);
        return flag;
    }


    /// <summary>
    /// Downloads one page of history from the open-data service and appends unseen lines to
    /// Results. It returns true while more pages remain, which drives the loop in FetchResults. The
    /// URL is built only when LotteryMapping has an entry for the lottery code; otherwise it stays
    /// empty.
    /// </summary>
    private bool GetOpenData(string openDataBaseUrl, string openDataApiUrl)
    {
        bool flag = false;
        try
        {
            string lotteryCode = this.Context.LotteryCode;
            string openDataUrl = string.Empty;
            string OpenCodeType = string.Empty;
            if (AppState.AccountData.Configuration.LotteryMapping.TryGetValue(lotteryCode, out OpenCodeType))
            {
                // The path is type, then DownLoadTotal, then DownLoadCount. For example, type T on
                // the first call gives '/api/opencode/T/2000/1' after the OpenCodeUrl base.
                openDataUrl = string.Format($"{IntelligentPlanning.AppInfo.OpenCodeUrl}/api/opencode/{OpenCodeType}/{this.DownLoadTotal}/{this.DownLoadCount}");
            }

            string text = "";
            int timeoutValue = 10000;
            // After a full download has finished once, FullDownloadDone replaces the default 10000 timeout
            // with AppState.OpenDataTimeout.
            if (AppState.FullDownloadDone)
            {
                timeoutValue = AppState.OpenDataTimeout;
            }

            HttpHelper.GetResponse(ref text, openDataUrl, "GET", string.Empty, openDataBaseUrl, timeoutValue);
            // The response passes through DecodeOpenData only when a mapping was found.
            if (!string.IsNullOrEmpty(OpenCodeType))
            {
                text = LotteryHelper.DecodeOpenData(text, "FASHAO");
            }

            // An empty body or '-1' ends paging, and '-1' also sets AppState.OpenDataEnded.
            if (text == "" || text == "-1")
            {
                if (text == "-1")
                {
                    AppState.OpenDataEnded = true;
                }
                return false;
            }

            Models.OpenCode openCode = JsonConvert.DeserializeObject<Models.OpenCode>(text);
            // The next page is current + 1. For example, current 3 with total 10 sets
            // DownLoadCount to 4 and returns true, while current 9 makes it 10, equal to total,
            // and returns false.
            DownLoadCount = openCode.current + 1;
            DownLoadTotal = openCode.total;
            // Codes lose their commas, and these lines do not go through FormatIssueLine.
            var codeListTemp = openCode.Data.Select(t => $"{t.issue}{'\t'}{t.code.Replace(",", string.Empty)}");
            foreach (string item in codeListTemp)
            {
                // List.Contains is a linear scan of Results for every incoming line. Duplicates
                // between pages are skipped.
                if (this.Results.Contains(item))
                {
                    continue;
                }
                this.Results.Add(item);
            }

            // The paging decision uses only the two counters, not whether this page added
            // anything.
            if(DownLoadCount == DownLoadTotal)
            {
                flag = false;
            }
            else
            {
                flag = true;
            }
        }
        catch
        {
        }

        return flag;                
    }

	/// <summary>
	/// POSTs the lottery game id and cuts the OldIssues array out of the response text, then walks
	/// it entry by entry with string extraction rather than JSON. An empty response, a missing
	/// array or CheckBreakConnect triggers AgainLoginMain with 10 and returns false with history
	/// untouched. Otherwise it sets Expect from the first GameSerialNumber in the text and fills
	/// Prize if empty.
	/// </summary>
	private bool FetchLgzxResults(int lotteryId) // Crawl for lg
	{
		bool flag = false;
		this.Context.AddedCount = 0;
		this.Context.ScannedCount = 0;
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		string text = "";
		try
		{
			string indexCode = this.Platform.GetIndexCode(this.Lottery);
            string lotteryLine = this.Platform.GetLotteryLine(this.Lottery, false);
            string postData = string.Format("lotteryGameId={0}", lotteryId);
            HttpHelper.GetResponse(ref text, indexCode, "POST", postData, lotteryLine);			
            string text2 = LotteryHelper.GetTextBetween(text, "\"OldIssues\":[", "]", 0);
            if (text == "" || text2 == "" || this.Platform.CheckBreakConnect(text))
			{
				this.Platform.AgainLoginMain(this.Lottery, text, 10);
				return false;
			}
			this.Platform.FailCount = 0;
			// Expect passes through FormatExpect exactly as each entry's issue does below, so both
			// use the same form.
			this.Platform.Expect = LotteryHelper.GetTextBetween(text, "GameSerialNumber\":\"", "\"", 0);
			this.Platform.Expect = LotteryHelper.FormatExpect(this.Platform.Expect, this.Lottery);
			if (this.Platform.Prize == "")
			{
				string xb = LotteryHelper.GetTextBetween(text, "\"UserReturnPoint\":", ",", 0);
				// Prize = 1800 + UserReturnPoint × 20. For example, 6.5 gives 1930. A non-numeric
				// value throws, and the outer catch swallows it.
				this.Platform.Prize = (1800.0 + Convert.ToDouble(xb) * 2.0 * 10.0).ToString();
			}
			Dictionary<string, string> dictionary2 = LotteryHelper.ToLineDictionary(this.Results);
			bool flag2 = true;
			// The array text ends with the last object's '}', so splitting on '},' leaves that
			// whole object as the final element. The loop stops at Length - 1 and never processes
			// it.
			string[] array = Strings.Split(text2, "},", -1, CompareMethod.Binary);
			for (int i = 0; i < array.Length - 1; i++)
			{
				string value = array[i];
				string text3 = LotteryHelper.GetTextBetween(value, "GameSerialNumber\":\"", "\"", 0);
				text3 = LotteryHelper.FormatExpect(text3, this.Lottery);
				// The code passes through NormalizeSeparators and FormatCode, then the PK10/飞艇 or 11选5
				// transform. After that, IsValidCode checks its length against the lottery group.
				string text4 = LotteryHelper.NormalizeSeparators(LotteryHelper.GetTextBetween(value, "GameWinningNumber\":\"", "\"", 0));
				text4 = LotteryHelper.FormatCode(text4, this.Lottery);
				if (this.Context.LotteryName.Contains("PK10") || this.Context.LotteryName.Contains("飞艇"))
				{
					text4 = LotteryHelper.FormatPK10Code(text4);
				}

                else if (this.Context.LotteryName.Contains("11选5"))
				{
					text4 = LotteryHelper.Format11X5Code(text4);
				}
				// Entries whose code fails IsValidCode are skipped without counting toward
				// ScannedCount.
				if (this.IsValidCode(text4))
				{
					string text5 = text3 + "\t" + text4;
					text5 = this.FormatIssueLine(text5);
					this.Context.ScannedCount++;
					if (dictionary2.ContainsKey(text5))
					{
						// Same stop rule as the other fetchers: stop at the first stored line,
						// succeed only if IsStopped is false or something new was gathered.
						flag = (!this.stopChecker.IsStopped() || dictionary.Count > 0);
						flag2 = false;
						break;
					}
					if (!dictionary.ContainsKey(text5))
					{
						dictionary[text5] = "";
						this.Context.AddedCount++;
					}
				}
			}
			// CheckResetNeeded runs only when the scan never met a stored line. It still takes
			// effect only when RequiredCount is non-zero.
			if (flag2)
			{
				this.CheckResetNeeded(dictionary, ref flag);
			}
		}
		catch (WebException ex)
		{
			if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
			{
				string text6 = "平台开奖返回403，请联系平台客服确认。";
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text6, DateTime = DateTime.Now});
                IntelligentPlanning.AppStatus.WarnMessage = text6;
			}
			else
			{
				string text7 = string.Format("平台开奖返回{0}，网路环境不佳。", ((HttpWebResponse)ex.Response)?.StatusCode);
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text7, DateTime = DateTime.Now});
                IntelligentPlanning.AppStatus.WarnMessage = text7;
			}
		}
		catch{}
		this.AppendResults(flag, dictionary);
		return flag;
	}

	/// <summary>
	/// Same parsing as FetchLgzxResults, but for VR lotteries. VRWebLoginMain must succeed first,
	/// the page is fetched with GET, and the request verification token is stored on
	/// Platform.Token. Failures re-login only when ShouldRelogin allows, using GetRetryCount.
	/// </summary>
	private bool FetchLgzxVrResults(int lotteryId)
	{
		bool flag = false;
		this.Context.AddedCount = 0;
		this.Context.ScannedCount = 0;
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		string text = "";
		try
		{
			if (!this.Platform.VRWebLoginMain(this.Lottery))
			{
				return false;
			}

			string indexCode = this.Platform.GetIndexCode(this.Lottery);
			string indexLine = this.Platform.GetIndexLine();
			HttpHelper.GetResponse(ref text, indexCode, "GET", string.Empty, indexLine);
			// Here the slice ends at '}]', so the last object has no closing brace after
			// splitting. The loop again leaves out that final element.
			string issuesText = LotteryHelper.GetTextBetween(text, "\"OldIssues\":", "}]", 0);
			// The retry count is 3, or 100 in OpenData mode.
			int retryCount = this.GetRetryCount(3);
			if (text == "" || issuesText == "" || this.Platform.CheckBreakConnect(text))
			{
				if (this.ShouldRelogin())
				{
					// In OpenData mode only the lottery mapped to this platform in LoginLotteryCodes
					// re-logs in, so several fetchers on one platform do not all trigger logins.
					this.Platform.AgainLoginMain(this.Lottery, text, retryCount);
				}
				return false;
			}
			this.Platform.FailCount = 0;

			this.Platform.Expect = LotteryHelper.GetTextBetween(text, "GameSerialNumber\":\"", "\"", 0);
			this.Platform.Expect = LotteryHelper.FormatExpect(this.Platform.Expect, this.Lottery);
			// The start index is that of '__RequestVerificationToken', so the first value="..."
			// after that name is taken. If the name is absent, IndexOf returns -1.
			this.Platform.Token = LotteryHelper.GetTextBetween(text, "value=\"", "\"", text.IndexOf("__RequestVerificationToken"));
			Dictionary<string, string> history = LotteryHelper.ToLineDictionary(this.Results);
			bool flag2 = true;
			string[] issues = Strings.Split(issuesText, "},", -1, CompareMethod.Binary);
			for (int i = 0; i < issues.Length - 1; i++)
			{
				string issueText = issues[i];
				string issue = LotteryHelper.GetTextBetween(issueText, "GameSerialNumber\":\"", "\"", 0);
				issue = LotteryHelper.FormatExpect(issue, this.Lottery);
				string code = LotteryHelper.NormalizeSeparators(LotteryHelper.GetTextBetween(issueText, "GameWinningNumber\":\"", "\"", 0));
				code = LotteryHelper.FormatCode(code, this.Lottery);
				// VR names use a different set of substrings for the FormatPK10Code transform, and
				// there is no 11选5 branch.
				if (this.Context.LotteryName.Contains("PK10") || this.Context.LotteryName.Contains("赛车") || this.Context.LotteryName.Contains("游泳") || this.Context.LotteryName.Contains("快艇"))
				{
					code = LotteryHelper.FormatPK10Code(code);
				}
				if (this.IsValidCode(code))
				{
					// The new line goes through FormatIssueLine in the same way as stored lines,
					// so the history lookup can match it.
					string issueLine = this.FormatIssueLine(issue + "\t" + code);
					this.Context.ScannedCount++;
					if (history.ContainsKey(issueLine))
					{
						flag = (!this.stopChecker.IsStopped() || dictionary.Count > 0);
						flag2 = false;
						break;
					}
					if (!dictionary.ContainsKey(issueLine))
					{
						dictionary[issueLine] = "";
						this.Context.AddedCount++;
					}
				}
			}
			if (flag2)
			{
				this.CheckResetNeeded(dictionary, ref flag);
			}
		}
		catch {}
		this.AppendResults(flag, dictionary);
		return flag;
	}

	/// <summary>
	/// Same flow as FetchLgzxVrResults, applied to this platform's VR lotteries.
	/// </summary>
	private bool FetchGdylVrResults(int lotteryId)
	{
		bool flag = false;
		this.Context.AddedCount = 0;
		this.Context.ScannedCount = 0;
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		string text = "";
		try
		{
            if (!this.Platform.VRWebLoginMain(this.Lottery))
            {
                return false;
            }

            string indexCode = this.Platform.GetIndexCode(this.Lottery);
            string indexLine = this.Platform.GetIndexLine();
			HttpHelper.GetResponse(ref text, indexCode, "GET", string.Empty, indexLine);
			string text2 = LotteryHelper.GetTextBetween(text, "\"OldIssues\":", "}]", 0);
            int retryCount = this.GetRetryCount(3);
            if (text == "" || text2 == "" || this.Platform.CheckBreakConnect(text))
			{
				if (this.ShouldRelogin())
				{
					this.Platform.AgainLoginMain(this.Lottery, text, retryCount);
				}
				return false;
			}
			this.Platform.FailCount = 0;

			this.Platform.Expect = LotteryHelper.GetTextBetween(text, "GameSerialNumber\":\"", "\"", 0);
			this.Platform.Expect = LotteryHelper.FormatExpect(this.Platform.Expect, this.Lottery);
            this.Platform.Token = LotteryHelper.GetTextBetween(text, "value=\"", "\"", text.IndexOf("__RequestVerificationToken"));
            Dictionary<string, string> dictionary2 = LotteryHelper.ToLineDictionary(this.Results);
            bool flag2 = true;
			string[] array = Strings.Split(text2, "},", -1, CompareMethod.Binary);
			for (int i = 0; i < array.Length - 1; i++)
			{
				string value = array[i];
				string text3 = LotteryHelper.GetTextBetween(value, "GameSerialNumber\":\"", "\"", 0);
				text3 = LotteryHelper.FormatExpect(text3, this.Lottery);
				string text4 = LotteryHelper.NormalizeSeparators(LotteryHelper.GetTextBetween(value, "GameWinningNumber\":\"", "\"", 0));
				text4 = LotteryHelper.FormatCode(text4, this.Lottery);
				if (this.Context.LotteryName.Contains("PK10") || this.Context.LotteryName.Contains("赛车") || this.Context.LotteryName.Contains("游泳") || this.Context.LotteryName.Contains("快艇"))
				{
					text4 = LotteryHelper.FormatPK10Code(text4);
				}
				if (this.IsValidCode(text4))
				{
					string text5 = text3 + "\t" + text4;
					text5 = this.FormatIssueLine(text5);
					this.Context.ScannedCount++;
					if (dictionary2.ContainsKey(text5))
					{
						flag = (!this.stopChecker.IsStopped() || dictionary.Count > 0);
						flag2 = false;
						break;
					}
					if (!dictionary.ContainsKey(text5))
					{
						dictionary[text5] = "";
						this.Context.AddedCount++;
					}
				}
			}
			if (flag2)
			{
				this.CheckResetNeeded(dictionary, ref flag);
			}
		}
		catch {}
		this.AppendResults(flag, dictionary);
		return flag;
	}

    /// <summary>
    /// Like FetchLgzxResults, but issues are used as returned, without FormatExpect. The whole body
    /// is also deserialized into GdylOpenCode. The next issue comes from OddsRestrict.SerialNumber
    /// rather than the first GameSerialNumber.
    /// </summary>
    private bool FetchGdylResults(int lotteryId) // Crawl from gdyl
	{
		bool flag = false;
		this.Context.AddedCount = 0;
		this.Context.ScannedCount = 0;
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		string text = "";
		try
		{
			string indexCode = this.Platform.GetIndexCode(this.Lottery);
            string lotteryLine = this.Platform.GetLotteryLine(this.Lottery, false);
            string postData = string.Format("lotteryGameId={0}", lotteryId);
            HttpHelper.GetResponse(ref text, indexCode, "POST", postData, lotteryLine);
            string jsonStr = LotteryHelper.GetTextBetween(text, "\"OldIssues\":[", "]", 0);
            if (text == "" || jsonStr == "" || this.Platform.CheckBreakConnect(text))
			{
				// A lost session or empty reply re-logs in with 10 and returns before any parsing.
				this.Platform.AgainLoginMain(this.Lottery, text, 10);
				return false;
			}
			this.Platform.FailCount = 0;

			// Deserializing the full body comes after the string checks. Invalid JSON throws into
			// the general catch before any lines are appended.
			GdylOpenCode gdylOpenCode = JsonConvert.DeserializeObject<GdylOpenCode>(text);
			Dictionary<string, string> dictionary2 = LotteryHelper.ToLineDictionary(this.Results);
			bool flag3 = true;
			// As in FetchLgzxResults, the final split element is left out by the loop bound.
			string[] array = Strings.Split(jsonStr, "},", -1, CompareMethod.Binary);
			for (int i = 0; i < array.Length - 1; i++)
			{
				string value = array[i];
				string text2 = LotteryHelper.GetTextBetween(value, "GameSerialNumber\":\"", "\"", 0);
				string text3 = LotteryHelper.NormalizeSeparators(LotteryHelper.GetTextBetween(value, "GameWinningNumber\":\"", "\"", 0));
				text3 = LotteryHelper.FormatCode(text3, this.Lottery);
				if (this.Context.LotteryName.Contains("PK10") || this.Context.LotteryName.Contains("飞艇"))
				{
					text3 = LotteryHelper.FormatPK10Code(text3);
				}
				else if (this.Context.LotteryName.Contains("11选5"))
				{
					text3 = LotteryHelper.Format11X5Code(text3);
				}
				if (this.IsValidCode(text3))
				{
					string text4 = text2 + "\t" + text3;
					text4 = this.FormatIssueLine(text4);
					this.Context.ScannedCount++;
					if (dictionary2.ContainsKey(text4))
					{
						flag = (!this.stopChecker.IsStopped() || dictionary.Count > 0);
						flag3 = false;
						break;
					}
					if (!dictionary.ContainsKey(text4))
					{
						dictionary[text4] = "";
						this.Context.AddedCount++;
					}
				}
			}
			if (flag3)
			{
				this.CheckResetNeeded(dictionary, ref flag);
			}
			// When Expect is empty it comes from OddsRestrict. Otherwise it advances only if the
			// current Expect is listed with a winning number, or is not listed at all. A listed
			// issue with an empty number keeps Expect unchanged.
			if (string.IsNullOrEmpty(this.Platform.Expect) && gdylOpenCode.OddsRestrict != null)
			{
				this.Platform.Expect = gdylOpenCode.OddsRestrict.SerialNumber;
				LotteryHelper.NextExpect = this.Platform.Expect;
			}
			else
			{
				string gameWinningNumber = gdylOpenCode.OldIssues.FirstOrDefault(t=> t.GameSerialNumber.Equals(this.Platform.Expect))?.GameWinningNumber;
				bool? flag2 = gdylOpenCode?.OldIssues?.Exists(t => t.GameSerialNumber.Equals(this.Platform.Expect));
				// For example, Expect 'A' listed with '12345' advances, 'A' listed with an empty
				// number stays, and 'A' missing from OldIssues advances.
				if (!string.IsNullOrEmpty(gameWinningNumber) || !flag2.GetValueOrDefault())
				{
					this.Platform.Expect = gdylOpenCode?.OddsRestrict?.SerialNumber;
					LotteryHelper.NextExpect = this.Platform.Expect;
				}
			}
		}
		catch (WebException ex)
		{
			if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
			{
				string text5 = "平台开奖返回403，请联系平台客服确认。";
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text5, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text5;
			}
			else
			{
				string text6 = string.Format("平台开奖返回{0}，网路环境不佳。", ((HttpWebResponse)ex.Response)?.StatusCode);
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text6, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text6;
			}
		}
		catch{}
		this.AppendResults(flag, dictionary);
		return flag;
	}

	/// <summary>
	/// POSTs a small JSON body with the lottery id and reads the entries of the data array. 'n'
	/// holds the issue and 'o' the code. Issues pass through Platform.GetAppExpect and then
	/// FormatExpect.
	/// </summary>
	private bool FetchSundResults(int lotteryId)
	{
		bool flag = false;
		this.Context.AddedCount = 0;
		this.Context.ScannedCount = 0;
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		string text = "";
		try
		{
			string indexCode = this.Platform.GetIndexCode(this.Lottery);
			string indexLine = this.Platform.GetIndexLine();
			// Parentheses stand in for braces so that string.Format does not read them as
			// placeholders. For example, id 7 formats to ("data":7) and becomes {"data":7}.
			string postData = string.Format("(\"data\":{0})", lotteryId).Replace("(", "{").Replace(")", "}");
			HttpHelper.GetResponse1(ref text, indexCode, "POST", postData, indexLine);
			string text2 = LotteryHelper.GetTextBetween(text, "\"data\":[{", "}]", 0);
            int retryCount = this.GetRetryCount(3);
            // Re-login is attempted only when ShouldRelogin allows; the method returns false
            // either way.
            if (text == "" || text2 == "" || this.Platform.CheckBreakConnect(text))
			{
				if (this.ShouldRelogin())
				{
					this.Platform.AgainLoginMain(this.Lottery, text, retryCount);
				}
				return false;
			}
			this.Platform.FailCount = 0;

			Dictionary<string, string> dictionary2 = LotteryHelper.ToLineDictionary(this.Results);
			bool flag2 = true;
			// Splitting on '},{' leaves no extra tail element, so every entry is processed and the
			// loop runs to Length.
			string[] array = Strings.Split(text2, "},{", -1, CompareMethod.Binary);
			for (int i = 0; i < array.Length; i++)
			{
				string value = array[i];
				string text3 = LotteryHelper.GetTextBetween(value, "\"n\":\"", "\"", 0);
				text3 = this.Platform.GetAppExpect(this.Lottery, text3);
				text3 = LotteryHelper.FormatExpect(text3, this.Lottery);
				string text4 = LotteryHelper.GetTextBetween(value, "\"o\":\"", "\"", 0);
				// 11选5 codes skip FormatCode, and PK10/飞艇 codes also pass through FormatPK10Code.
				if (!this.Context.LotteryName.Contains("11选5"))
				{
					text4 = LotteryHelper.FormatCode(text4, this.Lottery);
				}
				if (this.Context.LotteryName.Contains("PK10") || this.Context.LotteryName.Contains("飞艇"))
				{
					text4 = LotteryHelper.FormatPK10Code(text4);
				}
				if (this.IsValidCode(text4))
				{
					string text5 = text3 + "\t" + text4;
					text5 = this.FormatIssueLine(text5);
					this.Context.ScannedCount++;
					if (dictionary2.ContainsKey(text5))
					{
						flag = (!this.stopChecker.IsStopped() || dictionary.Count > 0);
						flag2 = false;
						break;
					}
					if (!dictionary.ContainsKey(text5))
					{
						dictionary[text5] = "";
						this.Context.AddedCount++;
					}
				}
			}
			if (flag2)
			{
				this.CheckResetNeeded(dictionary, ref flag);
			}
		}
		catch (WebException ex)
		{
			if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
			{
				string text6 = "平台开奖返回403，请联系平台客服确认。";
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text6, DateTime = DateTime.Now});
                IntelligentPlanning.AppStatus.WarnMessage = text6;
			}
			else
			{
				string text7 = string.Format("平台开奖返回{0}，网路环境不佳。", ((HttpWebResponse)ex.Response)?.StatusCode);
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text7, DateTime = DateTime.Now});
                IntelligentPlanning.AppStatus.WarnMessage = text7;
			}
		}
		catch{}
		this.AppendResults(flag, dictionary);
		return flag;
	}

	/// <summary>
	/// Sends a GraphQL query for the current cycle and the last 20 results, and turns each result
	/// into a line. It appends before updating Expect, ExpectID and LastCycleValue from
	/// lottery_cycle_now. Any exception returns false at once.
	/// </summary>
	private bool FetchFbaoResults(int lotteryId)
	{
		bool flag = false;
		this.Context.AddedCount = 0;
		this.Context.ScannedCount = 0;
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		string text = "";
        try
        {
            string indexCode = this.Platform.GetIndexCode(this.Lottery);
            string indexLine = this.Platform.GetIndexLine();
            int rowCount = 20;
            // The query text uses ( ) in place of braces and [ ] in place of parentheses, so it
            // can pass through string.Format.
            string postData = string.Format("(\"operationName\":\"GetLotteryCycle\",\"variables\":(\"game_id\":{0},\"row_count\":{1}),\"query\":\"query GetLotteryCycle[$game_id: Int!, $row_count: Int] (\n  LotteryGame[game_id: $game_id] (\n    game_id\n    game_value\n    lottery_cycle_now (\n      now_cycle_id\n      now_cycle_value\n      now_cycle_count_down\n      last_cycle_value\n      last_cycle_game_result\n      future_cycle_list (\n        cycle_id\n        cycle_value\n        __typename\n      )\n      __typename\n    )\n    lottery_result_history[row_count: $row_count] (\n      cycle_value\n      game_result\n      open_time\n      __typename\n    )\n    __typename\n  )\n)\n\")", this.Platform.GetBetsLotteryID(this.Lottery), rowCount);
            // ReplacePostdataChar runs before the square brackets become parentheses, so whatever
            // it does to parentheses does not touch the argument lists.
            postData = this.Platform.ReplacePostdataChar(postData).Replace("[", "(").Replace("]", ")");
            HttpHelper.GetResponse1(ref text, indexCode, "POST", postData, indexLine);
            string text2 = LotteryHelper.GetTextBetween(text, "\"lottery_result_history\":[{", "}]", 0);
            // A set Platform.NeedRelogin also forces a re-login, here with retry count 3.
            if (text == "" || text2 == "" || this.Platform.CheckBreakConnect(text) || this.Platform.NeedRelogin)
            {
                this.Platform.AgainLoginMain(this.Lottery, text, 3);
                return false;
            }
            this.Platform.FailCount = 0;

            // A missing data or LotteryGame node throws on the next line, and the general catch
            // returns false.
            Models.FbaoOpenCode fbaoOpenCode = JsonConvert.DeserializeObject<Models.FbaoOpenCode>(text);
            string nowCycleValue = fbaoOpenCode.data.LotteryGame.lottery_cycle_now.now_cycle_value;
            Dictionary<string, string> dictionary2 = LotteryHelper.ToLineDictionary(this.Results);
            bool flag2 = true;
            foreach (Models.lottery_result_history item in fbaoOpenCode.data.LotteryGame.lottery_result_history)
            {
                if (item.game_result == null)
                {
                    continue;
                }
                this.Context.ScannedCount++;
                string text3 = item.cycle_value;
                // By default the parts are joined with nothing. 动物, PK10, 飞艇 and 11选5 keep comma
                // separators.
                string text4 = string.Join(string.Empty, item.game_result.ToArray());
                if (this.Context.LotteryName.Contains("动物") || this.Context.LotteryName.Contains("PK10") || this.Context.LotteryName.Contains("飞艇") || this.Context.LotteryName.Contains("11选5"))
                {
                    text4 = string.Join(",", item.game_result.ToArray());
                }
                else if (this.Lottery == ConfigurationStatus.LotteryType.BNBTCUPDOWN)
                {
                    decimal.TryParse(item.game_result[0], out decimal change);
                    decimal.TryParse(item.game_result[1], out decimal basePrice);
                    decimal ratio = change / basePrice;
                    string trend = "平";
                    if (ratio > decimal.Zero)
                    {
                        trend = "涨";
                    }
                    else if (ratio < decimal.Zero)
                    {
                        trend = "跌";
                    }
                    // A negative change already carries '-' from formatting, so only zero and
                    // positive changes get '+'.
                    string sign = "+";
                    if (change < decimal.Zero)
                    {
                        sign = string.Empty;
                    }
                    text4 = string.Format("{0} {1}{2:f2}({3:P2})", trend, sign, change, ratio);
                }
                string text5 = text3 + "\t" + text4;
                text5 = this.FormatIssueLine(text5);
                if (dictionary2.ContainsKey(text5))
                {
                    flag = (!this.stopChecker.IsStopped() || dictionary.Count > 0);
                    flag2 = false;
                    break;
                }
                if (!dictionary.ContainsKey(text5))
                {
                    dictionary[text5] = string.Empty;
                    this.Context.AddedCount++;
                }
            }
            if (flag2)
            {
                this.CheckResetNeeded(dictionary, ref flag);
            }
            // Lines are appended inside the try, before the cycle fields are read. A later
            // exception therefore returns false even though history already grew.
            this.AppendResults(flag, dictionary);

            List<string> lastCycleResult = fbaoOpenCode.data?.LotteryGame?.lottery_cycle_now.last_cycle_game_result;
            Console.WriteLine("last_cycle_game_result: " + lastCycleResult?.ToString());
            // LastCycleValue is recorded only once the last cycle has a result.
            if (fbaoOpenCode.data?.LotteryGame?.lottery_cycle_now.last_cycle_game_result != null)
            {
                this.Platform.LastCycleValue = fbaoOpenCode.data?.LotteryGame?.lottery_cycle_now.last_cycle_value;
            }
            // Expect and ExpectID are always filled when empty. After that they move to now_cycle
            // only once last_cycle_game_result is present, so Expect does not advance while the
            // previous draw is still pending.
            if (string.IsNullOrEmpty(this.Platform.Expect))
            {
                this.Platform.Expect = fbaoOpenCode.data.LotteryGame.lottery_cycle_now.now_cycle_value;
                this.Platform.ExpectID = fbaoOpenCode.data.LotteryGame.lottery_cycle_now.now_cycle_id;
                LotteryHelper.NextExpect = this.Platform.Expect;
            }
            else
            {
                bool hasLastResult = fbaoOpenCode.data?.LotteryGame?.lottery_cycle_now.last_cycle_game_result != null;
                if (hasLastResult)
                {
                    this.Platform.Expect = fbaoOpenCode.data.LotteryGame.lottery_cycle_now.now_cycle_value;
                    this.Platform.ExpectID = fbaoOpenCode.data.LotteryGame.lottery_cycle_now.now_cycle_id;
                    LotteryHelper.NextExpect = this.Platform.Expect;
                }
            }
        }
        catch (WebException ex)
        {
            if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
            {
                string text6 = "平台开奖返回403，请联系平台客服确认。";
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text6, DateTime=DateTime.Now});
                IntelligentPlanning.AppStatus.WarnMessage = text6;
            }
            else
            {
                string text7 = string.Format("平台开奖返回{0}，网路环境不佳。", ((HttpWebResponse)ex.Response)?.StatusCode);
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text7, DateTime = DateTime.Now});
                IntelligentPlanning.AppStatus.WarnMessage = text7;
            }
            // Errors return false directly, skipping AppendResults; when the scan had finished,
            // AppendResults had already run inside the try.
            return false;
        }
        catch
        {
            return false;
        }
        return flag;
    }
    
    /// <summary>
    /// Uses the GraphQL endpoint at HttpHelper.CgUrl with three posts: the last 30 draw results,
    /// the current cycle, and a heartBeat mutation. Each draw becomes a '涨/跌/平' line with the
    /// change and the draw value. After appending, Expect and ExpectID are set from now_cycle on
    /// every successful call.
    /// </summary>
    private bool CgCrawl()
    {
        bool flag = false;
        this.Context.AddedCount = 0;
        this.Context.ScannedCount = 0;
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        string text = "";
        try
        {
            string postData = @"{
      ""operationName"":""lotteryDrawResultHistory"",
      ""variables"":{
         ""input"":{
            ""lottery_id"":" + this.Platform.GetBetsLotteryID(this.Lottery) + @"
         }
      },
      ""query"":""query lotteryDrawResultHistory($input: LotteryDetailInput) {\n  lottery_detail(input: $input) {\n    lottery {\n      id\n      code\n      __typename\n    }\n    draw_result_history(input: {limit: 30}) {\n      cycle_id\n      cycle_issue\n      draw_result\n      beforehand_draw {\n        hash\n        complete\n        suffix\n        __typename\n      }\n      __typename\n    }\n    __typename\n  }\n}\n""
   }";

            string requestURI = IntelligentPlanning.HttpHelper.CgUrl + "/graphql";
            IntelligentPlanning.HttpHelper.GetResponse1(ref text, requestURI, "POST", postData, IntelligentPlanning.HttpHelper.CgUrl);
            // An empty body, any body containing 'error', a lost connection or NeedRelogin counts as a
            // lost session.
            if (text == "" || text.Contains("error") || this.Platform.CheckBreakConnect(text) || this.Platform.NeedRelogin)
            {
                this.Platform.AgainLoginMain(this.Lottery, text, 3);
                return false;
            }
            this.Platform.FailCount = 0;

            // The history is parsed before the second request overwrites text.
            var cycleHistory = JsonConvert.DeserializeObject<Models.CgOpenCode>(text);

            // 取得换期的期数
            string checkData = @"{
   ""operationName"":""lottery_cycle_query"",
   ""variables"":{
      ""input"":{
         ""lottery_id"":" + this.Platform.GetBetsLotteryID(this.Lottery) + @"
      }
   },
   ""query"":""query lottery_cycle_query($input: LotteryDetailInput!) {\n  lottery_detail(input: $input) {\n    lottery {\n      id\n      code\n      name\n      base_type\n      enabled\n      __typename\n    }\n    now_cycle {\n      cycle_id\n      cycle_issue\n      countdown\n      is_allowed_bet_time\n      beforehand_draw {\n        hash\n        complete\n        suffix\n        __typename\n      }\n      __typename\n    }\n    last_cycle {\n      cycle_id\n      cycle_issue\n      draw_result\n      beforehand_draw {\n        hash\n        complete\n        suffix\n        __typename\n      }\n      __typename\n    }\n    __typename\n  }\n}\n""
}";

            IntelligentPlanning.HttpHelper.GetResponse1(ref text, requestURI, "POST", checkData, IntelligentPlanning.HttpHelper.CgUrl);

            var currentCycle = JsonConvert.DeserializeObject<Models.CgLotteryCycle>(text);
            // Holds now_cycle, which supplies the next Expect and ExpectID below.
            var nowCycle = currentCycle.data.lottery_detail.now_cycle;

            Dictionary<string, string> dictionary2 = LotteryHelper.ToLineDictionary(this.Results);
            bool flag2 = true;

            foreach (Models.CgOpenCodeDrawResultHistory item in cycleHistory.data.lottery_detail.draw_result_history)
            {
                this.Context.ScannedCount++;

                string cycleCode = item.cycle_issue;
                // The first draw_result value is the change and the second the draw value;
                // unparsable values become 0, which gives '平'. Fewer than two values throws at
                // ToList()[1]. For example, ['3.5','100.25'] gives '涨 +3.50(100.25)'.
                decimal.TryParse(item.draw_result.FirstOrDefault(), out var _upOrDown);
                decimal.TryParse(item.draw_result.ToList()[1], out var _draw);

                string tempResult = "平";
                if (_upOrDown > decimal.Zero)
                {
                    tempResult = "涨";
                }
                else if (_upOrDown < 0)
                {
                    tempResult = "跌";
                }

                string sign = "";
                if (_upOrDown > decimal.Zero)
                    sign = "+";

                string codeResult = $"{tempResult} {sign}{_upOrDown:f2}({_draw:f2})";
                string text2 = cycleCode + "\t" + codeResult;
                text2 = this.FormatIssueLine(text2);

                // Stop at the first stored line, as in the other fetchers.
                if (dictionary2.ContainsKey(text2))
                {
                    flag = (!this.stopChecker.IsStopped() || dictionary.Count > 0);
                    flag2 = false;
                    break;
                }
                if (!dictionary.ContainsKey(text2))
                {
                    dictionary[text2] = string.Empty;
                    this.Context.AddedCount++;
                }
            }
            if (flag2)
            {
                this.CheckResetNeeded(dictionary, ref flag);
            }
            this.AppendResults(flag, dictionary);
            // 改变期数
            this.Platform.Expect = nowCycle.cycle_issue;
            // Set on every successful call, whether or not anything new was found.
            this.Platform.ExpectID = nowCycle.cycle_id;
            LotteryHelper.NextExpect = this.Platform.Expect;

            // heatbeat
            string heartbeatPostJson = @"{""query"":""\nmutation {\n  heartBeat(input: {}) {\n    success\n  }\n}\n"",""variables"":{},""operationName"":null}";
            text = string.Empty;
            // The heartbeat reply is ignored. If this post throws, false is returned even though
            // the lines were already appended.
            IntelligentPlanning.HttpHelper.GetResponse1(ref text, requestURI, "POST", heartbeatPostJson, IntelligentPlanning.HttpHelper.CgUrl);
        }
        catch (WebException ex)
        {
            if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
            {
                string text5 = "平台开奖返回403，请联系平台客服确认。";
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text5, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text5;
            }
            else
            {
                string text6 = string.Format("平台开奖返回{0}，网路环境不佳。", ((HttpWebResponse)ex.Response)?.StatusCode);
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text6, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text6;
            }
            return false;
        }
        catch
        {
            return false;
        }
        return flag;
    }

    /// <summary>
    /// Handles up/down lotteries on the dzyl-family platforms. It POSTs game_id with nums 60 and
    /// re-logs in on a 417 status or a body code of 401, then walks cycles by bet_no, newest first.
    /// A cycle with both money values at 0 becomes the next Expect and triggers the rate refresh.
    /// Other cycles become '涨/跌/平' lines.
    /// </summary>
    private bool ZtCgCrawl()
    {
        var flag = false;
        this.Context.AddedCount = 0;
        this.Context.ScannedCount = 0;
        var pAddData = new Dictionary<string, string>();
        var loginResult = "";
        try
        {
            string indexCode = this.Platform.GetIndexCode(this.Lottery);
            string gameId = this.Platform.GetBetsLotteryID(this.Lottery);
            var postdata = new { game_id = int.Parse(gameId), nums = 60 };
            HttpStatusCode httpStatus = HttpHelper.GetResponse(ref loginResult, indexCode, "POST", postdata.ToJson(), this.Platform.GetLine());
            // 417 is the only status that triggers a re-login before parsing; the 401 body code is
            // checked after it.
            if (httpStatus == HttpStatusCode.ExpectationFailed)
            {
                this.Platform.AgainLoginMain(this.Lottery, loginResult, 10);
                return false;
            }
            this.Platform.FailCount = 0;

            var cycleHistory = JsonConvert.DeserializeObject<DzylOpenCodeResponse>(loginResult);
            if (cycleHistory.code == 401)
            {
                this.Platform.AgainLoginMain(this.Lottery, loginResult, 10);
                return false;
            }
			Dictionary<string, string> historyOpencodeDic = LotteryHelper.ToLineDictionary(this.Results);
			bool isAllExpect = true;
            // Key for PrizeStorage: PTID and lottery joined by '_'.
            string ksKey1 = string.Format("{0}_{1}", AppState.AccountData.PTID, Lottery);
			foreach (DzylOpenCode item in cycleHistory.data.OrderByDescending(t => t.bet_no))
            {
                this.Context.ScannedCount++;

                string cycleCode = item.bet_no;
                decimal.TryParse(item.begin_money, out decimal beginMoney); 
                decimal.TryParse(item.end_money, out decimal endMoney);

                // A cycle with both values at 0 is treated as the current issue. It never becomes
                // a line, and the loop continues past it.
                if (beginMoney == decimal.Zero && endMoney == decimal.Zero)
                {
                    // True when NextExpect is empty or differs from this bet_no. The extra
                    // requests below therefore run once per new issue, not on every fetch.
                    if (string.IsNullOrEmpty(LotteryHelper.NextExpect) || 
                        (!string.IsNullOrEmpty(LotteryHelper.NextExpect) && !LotteryHelper.NextExpect.Equals(item.bet_no)))
                    {
                        // 改变期数
                        this.Platform.Expect = item.bet_no;
                        // Updates the shared next issue so later fetches skip the refresh until
                        // the issue changes again.
                        LotteryHelper.NextExpect = this.Platform.Expect;
                         
                        //取得时间达率
                        try
                        {
                            string timeDetailParam = new{ id = int.Parse(gameId) }.ToJson();
                            string line = this.Platform.GetLine();                     	
                            HttpHelper.GetResponse(ref loginResult, line+"/game/open_time", "POST", timeDetailParam , this.Platform.GetLine());
                            var timeDetailInfo = JsonConvert.DeserializeObject<DzylOpenTimeResponse>(loginResult);

                            string lastTimeDetail;
                            if (Platform.PrizeStorage.TryGetValue(ksKey1, out lastTimeDetail))
                            {
                                // Both halves of the stored value are the same ratio; for example,
                                // 0.95 stores '0.95:0.95'.
                                Platform.PrizeStorage[ksKey1] = timeDetailInfo.data.ratio + ":" + timeDetailInfo.data.ratio;    // 更新比率
                            }
                            else
                            {
                                Platform.PrizeStorage.Add(ksKey1, timeDetailInfo.data.ratio + ":" + timeDetailInfo.data.ratio);
                            }
                            
                            // 取得兑换比值
                            string url = Platform.GetLine() + "/app/tokens_price";  
                            HttpHelper.GetResponse1(ref loginResult, url, "POST", "", url);
                            var priceResult = JsonConvert.DeserializeObject<DzylResponse<Dictionary<string, decimal>>>(loginResult);
                            if (priceResult.code == 200)
                            {
                                IntelligentPlanning.AppStatus.CurrencyExchangeRate = priceResult.data;
                            }
                            else
                            {
                                WebLog.WebLogAgent.Warn("更新賠率失敗 " + loginResult);
                            }

                            // 取得点线信息
                            var model = AppState.Platform.GetBalanceTypeDicDzyl();
                            if (model != null)
                            {
                                var dzSystemRatio = JsonConvert.DeserializeObject<Models.DzSystemRatio>(model.data.system_config.systemRatio);
                                IntelligentPlanning.AppStatus.dzRatios = dzSystemRatio.ratios;
                                IntelligentPlanning.AppStatus.SpecialRules = model.data.game_special_rules;
                            }
                        }
                        catch(Exception ex3)
                        {
                            // Failures in these side requests are only logged, and the scan
                            // continues.
                            WebLog.WebLogAgent.Warn("更新賠率失敗 " + loginResult + ", " + ex3.StackTrace);
                        }
                    }
                    continue;
                }

                // A cycle where only one of the two values is set is skipped entirely.
                if (beginMoney == decimal.Zero || endMoney == decimal.Zero) continue;

                string cycleResult = "平";
                string sign = "";

                if (endMoney > beginMoney)
                {
                    cycleResult = "涨";
                    sign = "+";
                }
                else if (beginMoney > endMoney)
                {
                    cycleResult = "跌";
                    sign = "-";
                }

                // Shows beginMoney then endMoney. For example, 100 → 105 gives '涨 +100.00(105.00)'
                // and 105 → 100 gives '跌 -105.00(100.00)'.
                string codeResult = $"{cycleResult} {sign}{beginMoney:f2}({endMoney:f2})";
                string singleOpencode = cycleCode + "\t" + codeResult;
                singleOpencode = this.FormatIssueLine(singleOpencode);

                // Reaching a stored line ends the scan. isAllExpect = false then keeps
                // CheckResetNeeded from running.
                if (historyOpencodeDic.ContainsKey(singleOpencode))
                {
                    flag = (!this.stopChecker.IsStopped() || pAddData.Count > 0);
                    isAllExpect = false;
                    break;
                }

                if (!pAddData.ContainsKey(singleOpencode))
                {
                    pAddData[singleOpencode] = string.Empty;
                    this.Context.AddedCount++;
                }
            }

            if (isAllExpect)
            {
                this.CheckResetNeeded(pAddData, ref flag);
            }
            this.AppendResults(flag, pAddData);
        }
        catch (WebException ex)
        {
            if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
            {
                string text5 = "平台开奖返回403，请联系平台客服确认。";
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text5, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text5;
            }
            else
            {
                string text6 = string.Format("平台开奖返回{0}，网路环境不佳。", ((HttpWebResponse)ex.Response)?.StatusCode);
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text6, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text6;
            }
            return false;
        }
        catch
        {
            return false;
        }
        return flag;

    }

    /// <summary>
    /// POSTs a request for 20 old issues and deserializes the body into XhuiOpenCode. Lines are
    /// SerialNumber plus the code, commas stripped except for PK10, 飞艇, 动物运动 and 11选5. Expect
    /// follows the FetchGdylResults rule but uses CurrentIssue. Every error path returns the
    /// current flag.
    /// </summary>
    private bool FetchXhuiResults(int lotteryId)
	{
		bool flag = false;
		this.Context.AddedCount = 0;
		this.Context.ScannedCount = 0;
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		string text = "";
		try
		{
			string indexCode = this.Platform.GetIndexCode(this.Lottery);
            string lotteryLine = this.Platform.GetLotteryLine(this.Lottery, false);
            string postData = "{\"OldIssueLength\":20}";
            HttpHelper.GetResponse(ref text, indexCode, "POST", postData, lotteryLine);
            string text2 = LotteryHelper.GetTextBetween(text, "\"OldIssues\":[", "]", 0);
            if (text == "" || text2 == "" || this.Platform.CheckBreakConnect(text))
			{
				// Same lost-session rule as the other string-checked fetchers, retry count 10.
				this.Platform.AgainLoginMain(this.Lottery, text, 10);
				return false;
			}
			this.Platform.FailCount = 0;

			XhuiOpenCode xhuiOpenCode = JsonConvert.DeserializeObject<XhuiOpenCode>(text);
			Dictionary<string, string> dictionary2 = LotteryHelper.ToLineDictionary(this.Results);
			bool flag2 = true;
			foreach (OldIssue item in xhuiOpenCode.OldIssues)
			{
				// Issues without a number are skipped, so they never end the scan or count as
				// scanned.
				if (string.IsNullOrEmpty(item.WinningNumber))
				{
					continue;
				}
				this.Context.ScannedCount++;
				string text3 = item.WinningNumber.Replace(",", string.Empty);
				if (this.Context.LotteryName.Contains("PK10") || this.Context.LotteryName.Contains("飞艇"))
				{
					text3 = item.WinningNumber;
				}
				else if (this.Context.LotteryName.Contains("动物运动"))
				{
					text3 = item.WinningNumber;
				}
				else if (this.Context.LotteryName.Contains("11选5"))
				{
					text3 = item.WinningNumber;
				}
				string text4 = item.SerialNumber + "\t" + text3;
				text4 = this.FormatIssueLine(text4);
				if (dictionary2.ContainsKey(text4))
				{
					flag = (!this.stopChecker.IsStopped() || dictionary.Count > 0);
					flag2 = false;
					break;
				}
				if (!dictionary.ContainsKey(text4))
				{
					dictionary[text4] = string.Empty;
					this.Context.AddedCount++;
				}
			}
			if (flag2)
			{
				this.CheckResetNeeded(dictionary, ref flag);
			}
			// Appends before updating Expect. An exception after this point still returns flag,
			// which may already be true.
			this.AppendResults(flag, dictionary);
			if (string.IsNullOrEmpty(this.Platform.Expect))
			{
				this.Platform.Expect = xhuiOpenCode.CurrentIssue.SerialNumber;
				LotteryHelper.NextExpect = this.Platform.Expect;
			}
			else
			{
				string winningNumber = xhuiOpenCode.OldIssues.FirstOrDefault(t => t.SerialNumber.Equals(this.Platform.Expect))?.WinningNumber;
				bool? flag3 = xhuiOpenCode?.OldIssues?.Exists(t => t.SerialNumber.Equals(this.Platform.Expect));
				// For example, Expect 'A' listed with a number, or missing from OldIssues, moves
				// Expect to CurrentIssue; 'A' listed without a number keeps it.
				if (!string.IsNullOrEmpty(winningNumber) || !flag3.GetValueOrDefault())
				{
					this.Platform.Expect = xhuiOpenCode.CurrentIssue.SerialNumber;
					LotteryHelper.NextExpect = this.Platform.Expect;
				}
			}
		}
		catch (WebException ex)
		{
			if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
			{
				string text5 = "平台开奖返回403，请联系平台客服确认。";
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text5, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text5;
			}
			else
			{
				string text6 = string.Format("平台开奖返回{0}，网路环境不佳。", ((HttpWebResponse)ex.Response)?.StatusCode);
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text6, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text6;
			}
		}
		catch{}
		return flag;
	}

	/// <summary>
	/// Adds each collected line to Results and NewResults and raises ResultCount by one. Nothing
	/// happens when append is false or no dictionary is passed. FetchAndSave sorts afterwards, so
	/// the dictionary's order is not relied on.
	/// </summary>
	private void AppendResults(bool append, Dictionary<string, string> pAddData = null)
	{
		if (!append || pAddData == null)
		{
			return;
		}
		foreach (string text in pAddData.Keys)
		{
			this.Results.Add(text);
			this.NewResults.Add(text);
            this.ResultCount++;
		}
	}

	/// <summary>
	/// Decides whether a fetch that never met stored history means the history is stale. With
	/// RequiredCount 0 nothing happens. Otherwise history is cleared and resetDone forced true when
	/// at least RequiredCount lines are new. It is also cleared when exactly one line is new and
	/// its issue differs from GetNextIssue of the latest stored issue. One new line with a matching
	/// issue only sets resetDone.
	/// </summary>
	private bool CheckResetNeeded(Dictionary<string, string> pAddData, ref bool resetDone)
	{
		if (this.RequiredCount != 0)
		{
			// For example, RequiredCount 5 with 5 new lines clears Results and ResultCount, and
			// the caller's AppendResults then makes those 5 the whole history.
			bool flag = pAddData.Count >= this.RequiredCount;
			bool flag2 = false;
			if (pAddData.Count == 1)
			{
				// With exactly one entry, GetKeys yields a one-element list, and the issue is
				// the text before its tab.
				List<string> list = LotteryHelper.GetKeys<string>(pAddData);
				string text = list[0].Split(new char[]
				{
					'\t'
				})[0];
				// The comparison uses the stored newest issue. This relies on Results still being
				// newest first from the last FetchAndSave.
				string text2 = this.GetLatestIssue();
				if (LotteryHelper.GetNextIssue(text2, "") != text)
				{
					flag2 = true;
				}
				else
				{
					resetDone = true;
				}
			}
			if (flag || flag2)
			{
				// Clears history before the caller appends, so the new lines replace rather than
				// extend the old ones.
				this.Results.Clear();
				this.ResultCount = 0;
				resetDone = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Validates codes only by length, per group from GetLotteryGroup: 5 for GPSSC (IsDigits must
	/// also accept it), 14 for GP11X5, 20 for GPPK10, 3 for GP3D. Any other group is rejected, so
	/// the fetchers that call this store nothing for other groups. For example, '01,02,03,04,05' is
	/// 14 characters.
	/// </summary>
	private bool IsValidCode(string code)
	{
		int length = code.Length;
		switch (LotteryHelper.GetLotteryGroup(this.Context.LotteryName, this.Context.LotteryCode))
		{
		case IntelligentPlanning.ConfigurationStatus.LotteryGroup.GPSSC:
			return length == 5 && LotteryHelper.IsDigits(code);
		case IntelligentPlanning.ConfigurationStatus.LotteryGroup.GP11X5:
			return length == 14;
		case IntelligentPlanning.ConfigurationStatus.LotteryGroup.GPPK10:
			return length == 20;
		case IntelligentPlanning.ConfigurationStatus.LotteryGroup.GP3D:
			return length == 3;
		default:
			return false;
		}
	}

	/// <summary>
	/// Only for lottery code 'PK10', puts a date and a space before the issue. The date is the one
	/// recorded for that issue in AppState.PK10IssueDates, otherwise today's date as yyyy-MM-dd. For
	/// example, '123456&lt;TAB&gt;code' becomes '&lt;date&gt; 123456&lt;TAB&gt;code'. A PK10 line
	/// without a tab throws at index [1].
	/// </summary>
	private string FormatIssueLine(string line)
	{
		string result = line;
		if (this.Context.LotteryCode == "PK10")
		{
			string text = result.Split(new char[]
			{
				'\t'
			})[0];
			string text2 = result.Split(new char[]
			{
				'\t'
			})[1];
			string text3 = System.DateTime.Now.ToString("yyyy-MM-dd");
			// A recorded date keeps a line identical across fetches; falling back to today's date
			// makes the same issue format differently on another day.
			if (AppState.PK10IssueDates.ContainsKey(text))
			{
				text3 = AppState.PK10IssueDates[text];
			}
			result = text3 + " " + text + "\t" + text2;
		}
		return result;
	}

	/// <summary>
	/// Returns the given default, or 100 in OpenData mode.
	/// </summary>
	private int GetRetryCount(int defaultCount = 3)
	{
		int result = defaultCount;
		if (AppState.AppType == IntelligentPlanning.ConfigurationStatus.AppType.OpenData)
		{
			result = 100;
		}
		return result;
	}

	/// <summary>
	/// Outside OpenData mode this always returns true. In OpenData mode it is true only when
	/// LoginLotteryCodes maps this platform's PTName to this lottery code. A missing PTName key throws
	/// KeyNotFoundException into the calling fetcher's catch.
	/// </summary>
	private bool ShouldRelogin()
	{
		bool result = false;
		if (AppState.AppType != IntelligentPlanning.ConfigurationStatus.AppType.OpenData || AppState.LoginLotteryCodes[this.Platform.PTName] == this.Context.LotteryCode)
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// OpenData mode only: takes the issue of Results[0] and stores GetNextIssue of it. For PK10 the
	/// date prefix is dropped first by taking the part after the first space. Any error, such as a
	/// PK10 line without a space, is swallowed and leaves LastIssue unchanged.
	/// </summary>
	private void UpdateLastIssue()
	{
		try
		{
			if (AppState.AppType == IntelligentPlanning.ConfigurationStatus.AppType.OpenData && this.Results.Count > 0)
			{
				string text = this.Results[0];
				string[] array = text.Split(new char[]
				{
					'\t'
				});
				string text2 = array[0];
                if (this.Lottery == ConfigurationStatus.LotteryType.PK10)
                {
                    string[] period = text2.Split(' ');
                    text2 = period[1];
                }
                this.LastIssue = LotteryHelper.GetNextIssue(text2, this.Context.LotteryCode);
            }
		}
		catch
		{
		}
	}

	/// <summary>
	/// GETs the history as JSON, a content list with numero and winNo, and re-logs in on a 417
	/// status. Expect is set from the first entry's numero through GetNextIssue on every successful
	/// parse, even when nothing new was found.
	/// </summary>
	private bool tmyl_opencode(int lotteryId)
    {
        bool flag = false;
        this.Context.AddedCount = 0;
        this.Context.ScannedCount = 0;
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        string text = "";
        try
        {
            var indexCode = this.Platform.GetIndexCode(this.Lottery);
			var httpStatus = HttpHelper.GetResponse(ref text, indexCode, "GET", string.Empty, this.Platform.GetLine());
            if (httpStatus == HttpStatusCode.ExpectationFailed)
            {
                this.Platform.AgainLoginMain(this.Lottery, text, 10);
                return false;
            }
            this.Platform.FailCount = 0;

            TmylOpenCodeHistory tmylOpenCodeHistory = JsonConvert.DeserializeObject<TmylOpenCodeHistory>(text);
            Dictionary<string, string> singleOpencodeDic = LotteryHelper.ToLineDictionary(this.Results);
            bool isAllExpect = true;
            foreach (TmylOpenCode item in tmylOpenCodeHistory.content)
            {
                // Entries without an issue number are skipped before counting.
                if (item.numero == null)
                {
                    continue;
                }
                this.Context.ScannedCount++;
                // Commas are stripped except for 11选5, PK10 and 飞艇, which keep the code as sent.
                string text2 = item.winNo.Replace(",", string.Empty);
                if (this.Context.LotteryName.Contains("11选5"))
                {
                    text2 = item.winNo;
                }

                if (this.Context.LotteryName.Contains("PK10") || this.Context.LotteryName.Contains("飞艇"))
                {
                    text2 = item.winNo;
                }
                string singleOpencode = item.numero + "\t" + text2;
                singleOpencode = this.FormatIssueLine(singleOpencode);
                if (singleOpencodeDic.ContainsKey(singleOpencode))
                {
                    flag = (!this.stopChecker.IsStopped() || dictionary.Count > 0);
                    isAllExpect = false;
                    break;
                }
                if (!dictionary.ContainsKey(singleOpencode))
                {
                    dictionary[singleOpencode] = string.Empty;
                    this.Context.AddedCount++;
                }
            }
            // An empty content list makes FirstOrDefault return null; the member access then
            // throws into the general catch, and the result is false.
            var expect = tmylOpenCodeHistory.content.FirstOrDefault().numero;
            this.Platform.Expect = LotteryHelper.GetNextIssue(expect, "");
            if (isAllExpect)
            {
                this.CheckResetNeeded(dictionary, ref flag);
            }
        }
        catch (WebException ex)
        {
            if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
            {
                string text4 = "平台开奖返回403，请联系平台客服确认。";
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text4, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text4;
            }
            else
            {
                string text5 = string.Format("平台开奖返回{0}，网路环境不佳。", ((HttpWebResponse)ex.Response)?.StatusCode);
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text5, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text5;
            }
        }
        catch (Exception)
        {
        }
        this.AppendResults(flag, dictionary);
        return flag;
    }

    /// <summary>
    /// Same pattern as tmyl_opencode, applied to a Tm3ResponseBase list. Each code is the code list
    /// joined without separators, and Expect comes from the first data entry.
    /// </summary>
    private bool tmyl3_opencode(int lotteryId)
    {
        bool flag = false;
        this.Context.AddedCount = 0;
        this.Context.ScannedCount = 0;
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        string text = "";
        try
        {
            var indexCode = this.Platform.GetIndexCode(this.Lottery);
			var httpStatus = HttpHelper.GetResponse(ref text, indexCode, "GET", string.Empty, this.Platform.GetLine());
            if (httpStatus == HttpStatusCode.ExpectationFailed)
            {
                this.Platform.AgainLoginMain(this.Lottery, text, 10);
                return false;
            }
            this.Platform.FailCount = 0;

            Tm3ResponseBase<List<Tm3OpenCodeData>> tm3LotteryResponse = JsonConvert.DeserializeObject<Tm3ResponseBase<List<Tm3OpenCodeData>>>(text);
            Dictionary<string, string> singleOpencodeDic = LotteryHelper.ToLineDictionary(this.Results);
            bool isAllExpect = true;
            foreach (Tm3OpenCodeData item in tm3LotteryResponse.data)
            {
                if (item.issue == null)
                {
                    continue;
                }
                this.Context.ScannedCount++;

                // Parts are joined without separators, e.g. ['1','2','3'] gives '123'.
                string singleOpencode = item.issue + "\t" + string.Join("", item.code.ToArray());
                singleOpencode = this.FormatIssueLine(singleOpencode);

                if (singleOpencodeDic.ContainsKey(singleOpencode))
                {
                    flag = (!this.stopChecker.IsStopped() || dictionary.Count > 0);
                    isAllExpect = false;
                    break;
                }
                if (!dictionary.ContainsKey(singleOpencode))
                {
                    dictionary[singleOpencode] = string.Empty;
                    this.Context.AddedCount++;
                }
            }
            // As in tmyl_opencode, an empty data list throws here and the result is false.
            var expect = tm3LotteryResponse.data.FirstOrDefault().issue;
            this.Platform.Expect = LotteryHelper.GetNextIssue(expect, "");
            if (isAllExpect)
            {
                this.CheckResetNeeded(dictionary, ref flag);
            }
        }
        catch (WebException ex)
        {
            if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
            {
                string text4 = "平台开奖返回403，请联系平台客服确认。";
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text4, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text4;
            }
            else
            {
                string text5 = string.Format("平台开奖返回{0}，网路环境不佳。", ((HttpWebResponse)ex.Response)?.StatusCode);
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text5, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text5;
            }
        }
        catch (Exception)
        {
        }
        this.AppendResults(flag, dictionary);
        return flag;
    }

    /// <summary>
    /// POSTs game_id with nums 60 and re-logs in on a 417 status or body code 401, then scans
    /// cycles by bet_no, newest first. Afterwards it asks /game/open_time for the current bet_no.
    /// When that differs from Expect, Expect and NextExpect move, and rates and ratio rules are
    /// refreshed unless AppState.Platform is xbyl. Non-web exceptions record an error and re-login.
    /// </summary>
    private bool dzyl_opencode(int index)
    {
        bool haveCrawlCycle = false;
        this.Context.AddedCount = 0;
        this.Context.ScannedCount = 0;
        var crawlExpectDic = new Dictionary<string, string>();
        var loginResult = "";
        try
        {
            string indexCode = this.Platform.GetIndexCode(this.Lottery);
            string gameId = this.Platform.GetBetsLotteryID(this.Lottery);
            var postdata = new { game_id = int.Parse(gameId), nums = 60 };

            var httpStatus = HttpHelper.GetResponse(ref loginResult, indexCode, "POST", postdata.ToJson(), this.Platform.GetLine());
            if (httpStatus == HttpStatusCode.ExpectationFailed)
            {
                this.Platform.AgainLoginMain(this.Lottery, loginResult, 10);
                return false;
            }
            this.Platform.FailCount = 0;

            var cycleHistory = JsonConvert.DeserializeObject<DzylOpenCodeResponse>(loginResult);
            if (cycleHistory.code == 401)
            {
                this.Platform.AgainLoginMain(this.Lottery, loginResult, 10);
                return false;
            }
            Dictionary<string, string> historyOpencodeDic = LotteryHelper.ToLineDictionary(this.Results);
            bool isAllExpect = true;
            foreach (var item in cycleHistory.data.OrderByDescending(t => t.bet_no))
            {
                this.Context.ScannedCount++;
                // Commas are kept for GP11X5 and GPPK10. That choice follows the globally
                // configured lottery group, not this instance's Lottery.
                var _openCode = item.bet_open_number.Replace(",", string.Empty);
                
                if(AppState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GP11X5 || AppState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GPPK10)
                {
                    _openCode = item.bet_open_number;
                }

                string singleOpencode = item.bet_no + "\t" + _openCode;                
                singleOpencode = this.FormatIssueLine(singleOpencode);

                if (historyOpencodeDic.ContainsKey(singleOpencode))
                {
                    // Stop at the first stored line; isAllExpect = false then keeps
                    // CheckResetNeeded from running.
                    haveCrawlCycle = (!this.stopChecker.IsStopped() || crawlExpectDic.Count > 0);
                    isAllExpect = false;
                    break;
                }

                if (!crawlExpectDic.ContainsKey(singleOpencode))
                {
                    crawlExpectDic[singleOpencode] = string.Empty;
                    this.Context.AddedCount++;
                }
            }

            //取得时间达率
            {
                var timeDetailParam = new { id = int.Parse(gameId) };
                string line = this.Platform.GetLine();                     	
                HttpHelper.GetResponse(ref loginResult, line+"/game/open_time", "POST", timeDetailParam.ToJson() , this.Platform.GetLine());
                var timeDetailInfo = JsonConvert.DeserializeObject<DzylOpenTimeResponse>(loginResult);

                // Platform.Expect must be non-null here; otherwise Equals throws into the general
                // catch, which logs and re-logs in.
                if (!this.Platform.Expect.Equals(timeDetailInfo.data.bet_no))
                {
                    this.Platform.Expect = timeDetailInfo.data.bet_no;
                    LotteryHelper.NextExpect = this.Platform.Expect;
                    try
                    {
                        if (AppState.Platform != AppState.xbyl)
                        {
                            // 取得兑换比值
                            string url1 = Platform.GetLine() + "/app/tokens_price";
                            HttpHelper.GetResponse1(ref loginResult, url1, "POST", "", url1);
                            var priceResult = JsonConvert.DeserializeObject<DzylResponse<Dictionary<string, decimal>>>(loginResult);
                            if (priceResult.code == 200)
                            {
                                IntelligentPlanning.AppStatus.CurrencyExchangeRate = priceResult.data;
                            }
                            else
                            {
                                WebLog.WebLogAgent.Warn("更新賠率失敗 " + loginResult);
                            }

                            var model = AppState.Platform.GetBalanceTypeDicDzyl();
                            if(model != null)
                            {
                                var dzSystemRatio = JsonConvert.DeserializeObject<Models.DzSystemRatio>(model.data.system_config.systemRatio);
                                IntelligentPlanning.AppStatus.dzRatios = dzSystemRatio.ratios;
                                IntelligentPlanning.AppStatus.SpecialRules = model.data.game_special_rules;
                            }
                        }
                    }
                    catch(Exception ex3)
                    {
                        WebLog.WebLogAgent.Warn("更新賠率失敗 " + loginResult + ", " + ex3.StackTrace);
                    }
                }
            }
            if (isAllExpect)
            {
                this.CheckResetNeeded(crawlExpectDic, ref haveCrawlCycle);
            }
            this.AppendResults(haveCrawlCycle, crawlExpectDic);
        }
        catch (WebException ex)
        {
            if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
            {
                string text5 = "平台开奖返回403，请联系平台客服确认。";
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text5, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text5;
            }
            else
            {
                string text6 = string.Format("平台开奖返回{0}，网路环境不佳。", ((HttpWebResponse)ex.Response)?.StatusCode);
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text6, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text6;
            }
        }
        catch (Exception ex2)
        {
            // Any non-web failure, including a parse error, is recorded and forces a re-login with
            // 10.
            IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = "开奖失败，返回资料异常", DateTime = DateTime.Now });
            WebLog.WebLogAgent.Warn("开奖失败 " + loginResult + ", " + ex2.StackTrace);
            this.Platform.AgainLoginMain(this.Lottery, loginResult, 10);
        }

        return haveCrawlCycle;
    }

    /// <summary>
    /// GETs history with GetResponse1 and re-logs in on 401 or when success is false. Issue numbers
    /// are normalized to start with a year before comparison. Expect then follows
    /// items.nextIssue.issueNO whenever the two differ.
    /// </summary>
    private bool cyyl_opencode(int index)
    {
        bool haveCrawlCycle = false;
        this.Context.AddedCount = 0;
        this.Context.ScannedCount = 0;
        var singleOpencodeDic = new Dictionary<string, string>();
        var loginResult = "";
        
        try
        {
            string indexCode = Platform.GetIndexCode(this.Lottery);
            var httpStatus = HttpHelper.GetResponse1(ref loginResult, indexCode, "GET", string.Empty, Platform.GetLine());
            if (httpStatus == HttpStatusCode.Unauthorized)
            {
                this.Platform.AgainLoginMain(this.Lottery, loginResult, 10);
                return false;
            }
            this.Platform.FailCount = 0;

            var cycleHistory = JsonConvert.DeserializeObject<Models.CYYL.CyResult<Models.CYYL.CyIssue>>(loginResult);
            if (!cycleHistory.success)
            {
                this.Platform.AgainLoginMain(this.Lottery, loginResult, 10);
                return false;
            }
            Dictionary<string, string> historyOpencodeDic = LotteryHelper.ToLineDictionary(this.Results);
            bool isAllExpect = true;
            // Whether the two-digit-year style applies is decided once, from the first item's
            // lotteryID, and used for every item.
            List<string> _otherSystemTwoDigitsYear = new List<string>() { "TAIWAN5PK10", "TAIWAN5SSC" };
            bool? _isOtherSystemTwoDigitsYear = null;
            foreach (var item in cycleHistory.items.openCodes.OrderByDescending(t => t.issueNO))
            {
                if(!_isOtherSystemTwoDigitsYear.HasValue)
                {
                    _isOtherSystemTwoDigitsYear = _otherSystemTwoDigitsYear.Contains(item.lotteryID.ToUpper());
                }
                this.Context.ScannedCount++;
                var _openCode = item.openCode.Replace(",", string.Empty);
                
                // Separators are kept for the 11X5, PK10 and PK6 groups of the globally configured
                // lottery.
                if(AppState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GP11X5 || AppState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GPPK10 || AppState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.PK6)
                {
                    _openCode = item.openCode;
                }

                var _year = DateTime.Now.Year;
                var _issueNO = item.issueNO;
                if (_isOtherSystemTwoDigitsYear.GetValueOrDefault())
                {
                    // For those lotteries the prefix is the current year minus 1911 followed by
                    // '0', added only when the issue starts with neither the four-digit year nor
                    // that number. For example, with that number N, issue '0456' becomes N + '0' +
                    // '0456'. Other lotteries just get the four-digit year prepended when it is
                    // missing.
                    var _serverDCSYear = _year - 1911;
                    if (!_issueNO.StartsWith(_year.ToString()) && !_issueNO.StartsWith(_serverDCSYear.ToString()))
                    {
                        _issueNO = _serverDCSYear.ToString() + "0" + _issueNO;
                    }
                }
                else
                {
                    if (!_issueNO.StartsWith(_year.ToString()))
                    {
                        _issueNO = _year.ToString() + _issueNO;
                    }
                }


                string singleOpencode = _issueNO + "\t" + _openCode;
                singleOpencode = this.FormatIssueLine(singleOpencode);

                if (historyOpencodeDic.ContainsKey(singleOpencode))
                {
                    haveCrawlCycle = (!this.stopChecker.IsStopped() || singleOpencodeDic.Count > 0);
                    isAllExpect = false;
                    break;
                }
 
                if (!singleOpencodeDic.ContainsKey(singleOpencode))
                {
                    singleOpencodeDic[singleOpencode] = string.Empty;
                    this.Context.AddedCount++;
                }
            }
            
            // Platform.Expect must be non-null, or Equals throws into the general catch.
            if (!this.Platform.Expect.Equals(cycleHistory.items.nextIssue.issueNO))
            {
                this.Platform.Expect = cycleHistory.items.nextIssue.issueNO;
                LotteryHelper.NextExpect = this.Platform.Expect;
            }

            if (isAllExpect)
            {
                this.CheckResetNeeded(singleOpencodeDic, ref haveCrawlCycle);
            }

            this.AppendResults(haveCrawlCycle, singleOpencodeDic);
        }
        catch (WebException ex)
        {
            if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
            {
                string text5 = "平台开奖返回403，请联系平台客服确认。";
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text5, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text5;
            }
            else
            {
                string text6 = string.Format("平台开奖返回{0}，网路环境不佳。", ((HttpWebResponse)ex.Response)?.StatusCode);
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = text6, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = text6;
            }
        }
        catch (Exception ex)
        {
            IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = "开奖失败，返回资料异常", DateTime = DateTime.Now });
            WebLog.WebLogAgent.Warn("开奖失败 " + loginResult + ", " + ex.StackTrace);
            this.Platform.AgainLoginMain(this.Lottery, loginResult, 10);
        }

        return haveCrawlCycle;
    }

    /// <summary>
    /// Starts the websocket helper on the platform line if it is not connected, then GETs history
    /// decoded by V6Helper.DecodeResult. A 417 status re-logs in unless the body contains 'Not
    /// Found'. Membership is checked against Results with Contains, and the scan continues past
    /// stored lines.
    /// </summary>
    private bool v6yl_opencode(int index)
	{
        if (!Utility.WebSocketHelper.IsConnected())
            Utility.WebSocketHelper.Start(Platform.GetLine());

        bool haveCrawlCycle = false;
		this.Context.AddedCount = 0;
		this.Context.ScannedCount = 0;
		var singleOpencodeDic = new Dictionary<string, string>();
		var loginResult = "";
		try
		{
			string indexCode = Platform.GetIndexCode(this.Lottery);
			var httpStatus = HttpHelper.GetResponse(ref loginResult, indexCode, "GET", string.Empty, Platform.GetLine());
			if (httpStatus == HttpStatusCode.ExpectationFailed && !loginResult.Contains("Not Found"))
			{
				this.Platform.AgainLoginMain(this.Lottery, loginResult, 10);
				return false;
			}
			this.Platform.FailCount = 0;

			// The raw body is decoded by V6Helper before use, not read directly as JSON.
			var cycleHistory = Utility.V6Helper.DecodeResult<Models.V6YL.V6IssueResult>(loginResult);

			Dictionary<string, string> historyOpencodeDic = LotteryHelper.ToLineDictionary(this.Results);
			bool isAllExpect = true;
			foreach (var item in cycleHistory.data.OrderByDescending(t => t.id))
            {
				this.Context.ScannedCount++;
				// The code format depends on the configured group, and on whether the configured
				// type is NEWETHLFFC.
				var _openCode = item.GetOpenCode(AppState.Configuration.Lottery.Group, AppState.Configuration.Lottery.Type == ConfigurationStatus.LotteryType.NEWETHLFFC);

				string singleOpencode = $"{Utility.V6Helper.FormatExpect(item.periods)}\t{_openCode}";
				singleOpencode = this.FormatIssueLine(singleOpencode);
				
				// A line not yet in Results sets the success flag and clears isAllExpect. The loop
				// stops only when such a line arrives after more than 20 are already gathered, so
				// at most 21 new lines are taken per fetch. Because of this, CheckResetNeeded runs
				// only when nothing new was found.
				if (!Results.Contains(singleOpencode))
				{
					haveCrawlCycle = (!this.stopChecker.IsStopped() || singleOpencodeDic.Count > 0);
					isAllExpect = false;
					if (singleOpencodeDic.Count > 20)
						break;
				}

				if (!Results.Contains(singleOpencode))
				{
					singleOpencodeDic[singleOpencode] = string.Empty;
					this.Context.AddedCount++;
				}
			}

			if (isAllExpect)
			{
				this.CheckResetNeeded(singleOpencodeDic, ref haveCrawlCycle);
			}

			this.AppendResults(haveCrawlCycle, singleOpencodeDic);
		}
		catch (WebException ex)
		{
			if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Forbidden)
			{
				string msg = "平台开奖返回403，请联系平台客服确认。";
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = msg, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = msg;
				WebLog.WebLogAgent.Warn("开奖失败 " + msg);
			}
			else
			{
				string msg = string.Format("平台开奖返回{0}，网路环境不佳。", ((HttpWebResponse)ex.Response)?.StatusCode);
                IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = msg, DateTime = DateTime.Now });
                IntelligentPlanning.AppStatus.WarnMessage = msg;
				WebLog.WebLogAgent.Warn("开奖失败 " + msg);
			}
		}
		catch (Exception ex)
		{
			// Non-web failures are recorded, logged with the raw body and followed by a re-login
			// with 10.
			IntelligentPlanning.AppStatus.AddErrorMessage(new Models.ExecutionHistory() { Type = "开奖失败", Message = "开奖失败，返回资料异常", DateTime = DateTime.Now });
			WebLog.WebLogAgent.Warn("开奖失败 " + loginResult + ", " + ex.StackTrace);
			this.Platform.AgainLoginMain(this.Lottery, loginResult, 10);
		}

		return haveCrawlCycle;
	}

	/// <summary>
	/// Inserts an externally supplied line at the front of Results if it is absent, rewrites the
	/// file and refreshes the form. ResultCount and NewResults are not changed here.
	/// </summary>
	public void SetOpenCode(string openCode)
    {
        if (!Results.Contains(openCode))
        {
            lock (_lock)
            {
                // Checked again inside the lock, so two threads delivering the same line insert it
                // only once.
                if (!Results.Contains(openCode))
                {
                    Results.Insert(0, openCode);
                    // The file is always written here, even in OpenData mode where FetchAndSave
                    // uses HistoryStore.
                    LotteryHelper.WriteLines(this.Context.DataFilePath, this.Results);
                    UiHost.MainForm.Invoke(AppState.RefreshList, new object[]{Results, Lottery, ResultCount});
                }
            }
        }
    }

    /// <summary>
    /// Static, so a single lock is shared by every OpenCodeFetcher instance.
    /// </summary>
    private static readonly object _lock = new object();

	/// <summary>
	/// Per-fetcher state: names and paths are set once in Initialize, and the counters are reset at
	/// the start of each platform fetch. ScannedCount counts lines considered and AddedCount lines
	/// collected.
	/// </summary>
	public class FetchContext
	{
		public int AddedCount = 0;
		public int ScannedCount = 0;
		public string DataDirectory = "";
		public string DataFilePath = "";
		public string LotteryName = "";
		public string LotteryCode = "";
	}
}
