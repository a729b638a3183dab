/*
 * Drives one betting-platform account over HTTP. WebLoginMain posts the credentials and stores the
 * returned bearer token in HttpHelper's shared static fields. StartTokenKeeper then arms a
 * one-minute timer, so TryRefreshToken can renew the token before its assumed three-hour life
 * ends; DoRefreshToken runs the same check on demand. GetPrize reads the game list, the agent rate
 * and the play rules, caches a prize per account, lottery and play, and fills V6LotteryMapping
 * (read by GetBetsLotteryID) and SoloDic (read by BetsMain). BetsMain builds bet contents through
 * GetPlayMethodID, GetNumberList1 and GetPrize, may compress large ones, posts them under a
 * deadline and re-stamps the plans with the period the platform reports. Token state and the
 * lookup maps are static, so all instances and the timer thread share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Net;
using Newtonsoft.Json;
using IntelligentPlanning.Utility;
using System.IO;
using IntelligentPlanning.Models.V6YL;
using System.Data;
using System.Diagnostics;
using Newtonsoft.Json.Linq;

namespace IntelligentPlanning
{
    /// <summary>
    /// Platform adapter built on PTBase. Most members are static, so a second instance reuses the
    /// same token, refresh state and lookup maps as the first.
    /// </summary>
    public class V6YL : PTBase
    {
        /// <summary>
        /// Maps "PTID_LotteryType_playName" to the rule's solo_bets threshold. Only GetPrize writes
        /// it; BetsMain reads it to set the solo flag.
        /// </summary>
        private static Dictionary<string, int> SoloDic = new Dictionary<string, int>();

        /// <summary>
        /// Token lifetime in seconds that is assumed after each login or refresh (10800 s = 3 h).
        /// The platform's reply is not consulted for this value.
        /// </summary>
        private static int TokenExpireTime { get; set; } = 10800;
        public V8.V8CaptchaReturn v8CaptchaReturn;
        /// <summary>
        /// Virtual so that derived platform classes can report a different type string.
        /// </summary>
        public virtual string AutoType => "v6";
        /// <summary>
        /// Local estimate of when the current bearer token stops working: set to now +
        /// TokenExpireTime on login and on each successful refresh.
        /// </summary>
        private static DateTime ExpireTime { get; set; }
        /// <summary>
        /// Refresh token from the last login or successful refresh. It is replaced only when a
        /// refresh returns a non-empty one.
        /// </summary>
        private static string RefreshToken { get; set; }

        /// <summary>
        /// With the 10800 s lifetime, the refresh window opens 9000 s (2.5 h) after login or after
        /// the last successful refresh.
        /// </summary>
        private const int RefreshAheadSeconds = 1800;    // 到期前 1800 秒 (30 分) 主動刷
        /// <summary>
        /// Stored into _nextRefreshTry by OnRefreshNetworkFail, so failed refreshes are retried at
        /// most every 30 s, whether the timer or a caller asks.
        /// </summary>
        private const int RefreshRetrySeconds = 30;      // 刷新失敗 30 秒後再試
        /// <summary>
        /// Created once per process and never disposed. Later logins only reset the flags it reads.
        /// </summary>
        private static System.Threading.Timer _tokenTimer;
        /// <summary>
        /// Taken with Monitor.TryEnter, so a second thread that finds a refresh in progress skips
        /// instead of waiting.
        /// </summary>
        private static readonly object _refreshLock = new object();
        /// <summary>
        /// Earliest time another refresh attempt may run. DateTime.MinValue means "no back-off".
        /// </summary>
        private static DateTime _nextRefreshTry = DateTime.MinValue;
        /// <summary>
        /// Counts consecutive failed refreshes for the log text. It is reset on login and on
        /// success.
        /// </summary>
        private static int _refreshFailCount;
        /// <summary>
        /// Makes sure the "login about to expire" notice is raised only once per login while in
        /// RefreshUnavailable mode.
        /// </summary>
        private static bool _expiryWarned;
        /// <summary>
        /// Set the first time DumpRulesOnce writes files, so the rule snapshot is taken at most
        /// once per process.
        /// </summary>
        private static bool _rulesDumped;
        protected const string BetAutoType = "pcbot";   // 下注來源類型
        public string LastAdoptedPeriods;   // 最近一次依回應 periods 改記的期號
        public static bool TokenInvalid { get; private set; }     // 登入真的失效(平台明確拒絕刷新), 投注直接跳過
        /// <summary>
        /// Cleared by StartTokenKeeper on every login. Once set, TryRefreshToken stops calling the
        /// refresh endpoint until the token's local expiry passes.
        /// </summary>
        public static bool RefreshUnavailable { get; private set; } // 平台無法續期: token 未過期時繼續投注

        /// <summary>
        /// Maps configured lottery names to the game names that the platform's game list uses. An
        /// expression-bodied property, so each access builds a new dictionary.
        /// </summary>
        private static Dictionary<string, string> LotteryNameMapping => new Dictionary<string, string>
        {
            {"波场极速彩00区块","哈希极速彩"},
            {"波场1分彩00区块","哈希一分彩"},
            {"波场3分彩00区块","哈希三分彩"},
            {"波场5分彩00区块","哈希五分彩"},
            {"波场极速彩03开奖","波场极速彩"},
            {"波场1分彩03开奖","波场一分彩"},
            {"波场3分彩03开奖","波场三分彩"},
            {"波场5分彩03开奖","波场五分彩"}
        };

        /// <summary>
        /// Platform game name → game id, built from the first game list fetched in GetPrize and
        /// never rebuilt afterwards. It stays null until GetPrize succeeds that far.
        /// </summary>
        private static Dictionary<string, string> V6LotteryMapping { get; set; }

        public override string GetLoginLine()
        {
            return $"{GetLine()}/auth/login";
        }

        /// <summary>
        /// pType is ignored; every lottery type uses the same user-info endpoint.
        /// </summary>
        public override string GetAccountsMemLine(ConfigurationStatus.LotteryType pType)
        {
            return $"{GetLine()}/api/users/i/info";
        }

        public override string GetBetsLine(ConfigurationStatus.LotteryType pType)
        {
            return $"{GetLine()}/api/web_bets/lott";
        }

        /// <summary>
        /// Builds the draw-history URL from a log-name base picked by the configured lottery name
        /// and a suffix picked by pType, or by the open interval when pType is not listed.
        /// </summary>
        public override string GetIndexCode(ConfigurationStatus.LotteryType pType)
        {
            // Default base name, used when no name check below matches.
            var apiLine = "lottery_log";
            // "以太坊极速彩" also contains "以太", so it has to be tested before the general "以太" branch
            // or it would get eth_lottery_log.
            if (GlobalState.Configuration.Lottery.Name.Contains("以太坊极速彩"))
            {
                apiLine = "eth_block_log";
            }
            else if (GlobalState.Configuration.Lottery.Name.Contains("以太"))
            {
                apiLine = "eth_lottery_log";
            }
            else if (GlobalState.Configuration.Lottery.Name.Contains("币安"))
            {
                apiLine = "bsc_lottery_log";
            }
            else if (GlobalState.Configuration.Lottery.Name.Contains("台湾5分彩") || GlobalState.Configuration.Lottery.Name.Contains("台湾PK10"))
            {
                apiLine = "tw_lottery_log";
            }
            // Suffix tables. Example: a listed V6TRX3FC type with base lottery_log gives
            // "lottery_log303", and the URL ends "/api/lottery_log303s?limit=30&page=1".
            switch (pType)
            {
                case ConfigurationStatus.LotteryType.V6HASHHFC:
                    apiLine += "05";
                    break;
                case ConfigurationStatus.LotteryType.V6HASHFFC:
                case ConfigurationStatus.LotteryType.CHASH1FC:
                    apiLine += "";
                    break;
                case ConfigurationStatus.LotteryType.V6HASH3FC:
                case ConfigurationStatus.LotteryType.CHASH3FC:
                    apiLine += "3";
                    break;
                case ConfigurationStatus.LotteryType.V6HASH5FC:
                case ConfigurationStatus.LotteryType.CHASH5FC:
                    apiLine += "5";
                    break;
                case ConfigurationStatus.LotteryType.V6TRXHFC:
                    apiLine += "033";
                    break;
                case ConfigurationStatus.LotteryType.V6TRXFFC:
                    apiLine += "103";
                    break;
                case ConfigurationStatus.LotteryType.V6TRX3FC:
                    apiLine += "303";
                    break;
                case ConfigurationStatus.LotteryType.V6TRX5FC:
                    apiLine += "503";
                    break;
                // For unlisted types, the suffix comes from the lottery name and its open interval
                // in minutes.
                default:
                    var openInterval = GlobalState.Configuration.Lottery.OpenInterval;
                    if (GlobalState.Configuration.Lottery.Name.Contains("波场"))
                    {
                        // Exact double comparisons. An interval not listed here, say 2, leaves the
                        // base name with no suffix.
                        if (openInterval == 0.5)
                        {
                            apiLine += "033";
                        }
                        else if (openInterval == 1)
                        {
                            apiLine += "103";
                        }
                        else if (openInterval == 3)
                        {
                            apiLine += "303";
                        }
                        else if (openInterval == 5)
                        {
                            apiLine += "503";
                        }
                    }
                    else if (GlobalState.Configuration.Lottery.Name.Contains("以太") || GlobalState.Configuration.Lottery.Name.Contains("币安"))
                    {
                        if (openInterval == 3)
                        {
                            apiLine += "3";
                        }
                        else if (openInterval == 5)
                        {
                            apiLine += "5";
                        }
                    }
                    break;
            }
            // The trailing "s" is appended to every base, so "eth_block_log" becomes
            // ".../api/eth_block_logs?limit=30&page=1".
            return $"{GetLine()}/api/{apiLine}s?limit=30&page=1";
        }

        /// <summary>
        /// Keys are the AppStatus.BalanceType codes. The same codes select the balance field in
        /// GetAccountsMem and are sent as the bet currency in BetsMain.
        /// </summary>
        public override Dictionary<string, string> GetBalanceTypeDic()
        {
            return new Dictionary<string, string>() {
                    { "0", "USDT" },
                    { "1", "TRX" },
                    { "3", "CNY" }
            };
        }

        /// <summary>
        /// Logs in and, on success, installs the bearer token globally and starts the token keeper
        /// and WebSocket. Returns false with a hint in pHint on each failure path; the hint "40091"
        /// is passed through as the raw code for the caller.
        /// </summary>
        public override bool WebLoginMain(string pID, string pW, ref string pHint)
        {
            try
            {
                var strReturn = "";
                // 查詢站點是否啟用加密
                try
                {
                    var strCheck = "";
                    // The site-info lookup is keyed by the host part of the configured line.
                    var loginRoute = new Uri(GetLine());
                    string checkUrl = $"{GetLine()}/api/sites/info/{loginRoute.Host}";

                    HttpHelper.GetResponse1(ref strCheck, checkUrl, "GET", "", GetLine());
                    var checkResult = JsonConvert.DeserializeObject<V6CheckResult>(strCheck);
                    // A non-empty x_data switches V6Helper into encrypted mode for
                    // EncodeData/DecodeResult. Any failure in this probe is swallowed, and the
                    // flag keeps its previous value.
                    if (!string.IsNullOrEmpty(checkResult.x_data))
                    {
                        V6Helper.IsEncrypt = true;
                    }
                }
                catch { }

                var login = new V6LoginInput
                {
                    username = pID,
                    password = pW,
                    is_ai = true
                };
                // A captcha result, if one was stored, is attached to the login. Provider "aliyun"
                // sends captcha_verify_param; any other provider, including the "tencent" default
                // for a null provider, sends ticket and randstr.
                var captchaProvider = "";
                if (AppStatus.V8CaptchaReturn != null)
                {
                    captchaProvider = AppStatus.V8CaptchaReturn.provider ?? "tencent";
                    if (captchaProvider == "aliyun")
                    {
                        login.captcha_verify_param = AppStatus.V8CaptchaReturn.captcha_verify_param;
                    }
                    else
                    {
                        login.ticket = AppStatus.V8CaptchaReturn.ticket;
                        login.rand_str = AppStatus.V8CaptchaReturn.randstr;
                    }
                    // Clearing the stored captcha makes it single-use, so a later login attempt
                    // needs a fresh one.
                    AppStatus.V8CaptchaReturn = null;
                }
                var indexLine = "";
                var url = GetLoginLine();
                // The first login attempt. The status code is kept only for the final checks; the
                // body decides the 40045 and 40091 branches.
                var statusCode = HttpHelper.GetResponse1(ref strReturn, url, "POST", V6Helper.EncodeData(login.ToJson()), indexLine);
                V6LoginResult res;
                try
                {
                    // A body that cannot be decoded into V6LoginResult ends the login with a
                    // generic hint and logs the raw response.
                    res = V6Helper.DecodeResult<V6LoginResult>(strReturn);
                }
                catch (Exception)
                {
                    pHint = "登录失败";
                    WebLog.WebLogAgent.Warn("登录失败, " + login.username + " - " + strReturn);
                    return false;
                }

                // Code 40045 makes the user enter a Google code in an input box. The login is then
                // resent with the same credentials and the same captcha fields as the first
                // request.
                if (res.code == "40045")
                {
                    var code = CommonHelper.InputBox("请输入谷歌验证码", "", "", false, "", false);
                    var login2 = new V6LoginInput
                    {
                        google_code = code,
                        username = pID,
                        password = pW,
                        is_ai = true
                    };
                    // The captcha fields are copied from the first request, because
                    // AppStatus.V8CaptchaReturn has already been cleared.
                    if (captchaProvider == "aliyun")
                    {
                        login2.captcha_verify_param = login.captcha_verify_param;
                    }
                    else if (!string.IsNullOrEmpty(login.ticket))
                    {
                        login2.ticket = login.ticket;
                        login2.rand_str = login.rand_str;
                    }
                    statusCode = HttpHelper.GetResponse1(ref strReturn, url, "POST", V6Helper.EncodeData(login2.ToJson()), indexLine);
                }
                else if (res.code == "40091")
                {
                    pHint = "40091";
                    return false;
                }
                try
                {
                    // Decodes strReturn again: this is the second response after the 40045 path,
                    // or the unchanged first response otherwise.
                    res = V6Helper.DecodeResult<V6LoginResult>(strReturn);
                }
                catch (Exception)
                {
                    pHint = "登录失败";
                    WebLog.WebLogAgent.Warn("登录失败, " + login.username + " - " + strReturn);
                    return false;
                }
                // Checks run in order: 40091, then a non-OK HTTP status, then any non-empty code.
                // A 200 response that carries an error code still fails at the third check.
                if (res.code == "40091")
                {
                    pHint = "40091";
                    return false;
                }
                else if (statusCode != HttpStatusCode.OK)
                {
                    var msg = "登录失败";
                    // Falls back to the platform message when the body decoded. Since res was just
                    // decoded without throwing, this usually applies.
                    if (res != null)
                    {
                        msg = res.message;
                    }
                    pHint = msg;
                    return false;
                }
                else if (!string.IsNullOrEmpty(res.code))
                {
                    pHint = $"登录失败 - {res.message}";
                    return false;
                }
                // These HttpHelper statics are shared by all later requests, so from here on every
                // call sends "Authorization: <token_type> <token>".
                HttpHelper.BetsTokenKey = "Authorization";
                HttpHelper.BetsTokenValue = res.data.token_type + " " + res.data.token;
                HttpHelper.BetsToken = res.data.token;
                // Expiry is estimated locally from TokenExpireTime, not read from the response.
                ExpireTime = DateTime.Now.AddSeconds(TokenExpireTime);
                RefreshToken = res.data.refresh_token;
                // Resets the refresh flags for the new login; the timer itself is created only on
                // the first login.
                StartTokenKeeper();

                // The WebSocket is started only after the token is installed.
                WebSocketHelper.Start(GetLine());

                return true;
            }
            catch (Exception)
            {
                // Any exception outside the inner catches is reported as a network failure.
                pHint = "登录失败 - 网络异常";
            }

            return false;
        }

        // ===== 登录凭证续期: 客户端自动刷新, 投注不中断 =====
        private static void StartTokenKeeper()
        {
            // Every login clears earlier refresh failures and the invalid or unavailable modes, so
            // bets are not blocked by a previous session's state.
            TokenInvalid = false;
            RefreshUnavailable = false;
            _expiryWarned = false;
            _nextRefreshTry = DateTime.MinValue;
            _refreshFailCount = 0;
            // The timer starts only once per process: first tick after 60 s, then every 60 s. It
            // calls TokenKeeperTick on a thread-pool thread.
            if (_tokenTimer == null)
            {
                // 每分钟一次: 未到刷新窗口直接返回, 輕量
                _tokenTimer = new System.Threading.Timer(_ => TokenKeeperTick(), null, 60000, 60000);
            }
        }

        /// <summary>
        /// Timer callback. It runs the refresh on the currently active platform object, if that
        /// object is a logged-in V6YL.
        /// </summary>
        private static void TokenKeeperTick()
        {
            try
            {
                // Uses GlobalState.Platform rather than a captured instance, so a derived class
                // registered as the platform gets its own GetLine in the refresh URL.
                var v6 = GlobalState.Platform as V6YL;   // 用執行期實際型別
                // When the user is not logged in, no refresh is attempted, even if the token
                // window has opened.
                if (v6 == null || !v6.PTLoginStatus) return;
                v6.TryRefreshToken("定时");
            }
            catch (Exception ex)
            {
                try { WebLog.WebLogAgent.Warn("[Token] 定时续期例外: " + ex.Message); } catch { }
            }
        }

        /// <summary>投注前確認 token, 接近到期就先刷新</summary>
        public override void DoRefreshToken()
        {
            // Same path as the timer with source "投注前". Exceptions are logged, never thrown, so a
            // caller is never stopped by a refresh error.
            try
            {
                TryRefreshToken("投注前");
            }
            catch (Exception ex)
            {
                try { WebLog.WebLogAgent.Warn("[Token] 投注前续期例外: " + ex.Message); } catch { }
            }
        }

        /// <summary>
        /// Renews the bearer token once the window opens, which is RefreshAheadSeconds before
        /// ExpireTime. Example: logged in at 10:00, ExpireTime is 13:00, so calls before 12:30
        /// return at once. A failure backs off for 30 s. An explicit rejection switches to
        /// RefreshUnavailable, or to TokenInvalid if the token has already expired.
        /// </summary>
        private void TryRefreshToken(string source)
        {
            // After an explicit rejection on an expired token, nothing more is tried until the
            // next login.
            if (TokenInvalid) return;

            // In RefreshUnavailable mode the notice fires once, ten minutes before expiry (12:50
            // for a 13:00 expiry). Another refresh is tried only after ExpireTime has passed.
            if (RefreshUnavailable)
            {
                // 平台無法續期: token 未過期前繼續投注
                if (!_expiryWarned && DateTime.Now >= ExpireTime.AddMinutes(-10))
                {
                    // Set before notifying, so a concurrent tick cannot raise the popup twice.
                    _expiryWarned = true;
                    var exMsg = $"登录凭证约 {ExpireTime:HH:mm} 到期，且平台无法自动续期，请在到期前重新登录，以免投注中断";
                    ConnNotify.History("⚠ 登录即将到期", exMsg);
                    ConnNotify.Popup("登录即将到期", exMsg);
                }
                // token 真的過期才擋投注
                if (DateTime.Now < ExpireTime) return;
            }

            // Cheap checks before the lock: outside the window, or within the 30 s back-off after
            // a failure, do nothing.
            if (DateTime.Now < ExpireTime.AddSeconds(-RefreshAheadSeconds)) return;
            if (DateTime.Now < _nextRefreshTry) return;
            // Non-blocking: if the timer and a bet thread arrive together, only one sends the
            // request and the other returns at once.
            if (!Monitor.TryEnter(_refreshLock)) return;   // 已有另一條線程在刷
            try
            {
                // Re-checked under the lock. Another thread may have refreshed, moving ExpireTime
                // forward, or marked the token invalid, between the first check and TryEnter.
                if (TokenInvalid || DateTime.Now < ExpireTime.AddSeconds(-RefreshAheadSeconds)) return;

                // The refresh request carries only the stored refresh token, encoded the same way
                // as the login body.
                var url = $"{GetLine()}/auth/refresh/token";
                var input = new V6RefreshToken { refresh_token = RefreshToken };
                var indexLine = "";
                var strReturn = "";
                HttpStatusCode code;
                try
                {
                    code = HttpHelper.GetResponse1(ref strReturn, url, "POST", V6Helper.EncodeData(input.ToJson()), indexLine);
                }
                catch (Exception ex)
                {
                    // A transport exception counts as a retryable failure and uses the 30 s
                    // back-off.
                    OnRefreshNetworkFail(source, $"网络异常: {ex.Message}");
                    return;
                }

                V6LoginResult res = null;
                // An empty or undecodable body leaves res null, which later counts as a retryable
                // failure rather than a rejection.
                try { if (!string.IsNullOrEmpty(strReturn)) res = V6Helper.DecodeResult<V6LoginResult>(strReturn); } catch { res = null; }

                // Success needs HTTP 200, success=true and a non-empty token. A 200 reply without
                // a token falls through to the failure branches.
                if (code == HttpStatusCode.OK && res != null && res.success && res.data != null && !string.IsNullOrEmpty(res.data.token))
                {
                    HttpHelper.BetsTokenKey = "Authorization";
                    HttpHelper.BetsTokenValue = res.data.token_type + " " + res.data.token;
                    HttpHelper.BetsToken = res.data.token;
                    // Each success pushes expiry to now + 3 h, so the next window opens 2.5 h
                    // later.
                    ExpireTime = DateTime.Now.AddSeconds(TokenExpireTime);
                    // A reply without a new refresh token keeps the old one for the next refresh.
                    if (!string.IsNullOrEmpty(res.data.refresh_token)) RefreshToken = res.data.refresh_token;
                    _refreshFailCount = 0;
                    _nextRefreshTry = DateTime.MinValue;

                    WebLog.WebLogAgent.Info($"[Token] 登录续期成功 ({source}), 下次续期 {ExpireTime.AddSeconds(-RefreshAheadSeconds):HH:mm:ss}");
                    ConnNotify.History("登录续期", $"登录凭证已续期（{source}），下次续期时间 {ExpireTime.AddSeconds(-RefreshAheadSeconds):HH:mm:ss}");

                    // 保持 WebSocket 与登录一致
                    if (!WebSocketHelper.IsConnected())
                    {
                        // Restarted only when the socket is down; a connected socket is left
                        // alone.
                        WebSocketHelper.Start(GetLine(), restart: true);
                    }
                    return;
                }

                // 平台明確拒絕 → 無法自動續期
                if (res != null && (res.code == "40010" || (!string.IsNullOrEmpty(res.message) && res.message.Contains("无效的令牌"))))
                {
                    // Code 40010, or a message containing "无效的令牌", counts as an explicit
                    // rejection, and the refresh is not retried on a timer.
                    WebLog.WebLogAgent.Warn("[Token] 刷新登入失败 (" + source + ") - " + JsonConvert.SerializeObject(res));
                    // If the current token still works, betting continues in RefreshUnavailable
                    // mode. If it has already expired, TokenInvalid is set.
                    if (DateTime.Now < ExpireTime)
                    {
                        // 切無法續期模式, token 未過期前繼續投注
                        RefreshUnavailable = true;
                        var msg = $"平台续期接口返回 {res.code}（{res.message}），无法自动续期；当前登录仍可继续投注，" +
                                  $"预计 {ExpireTime:HH:mm} 到期，到期后请重新登录";
                        AppStatus.WarnMessage = msg;
                        ConnNotify.History("⚠ 登录续期失败", msg);
                    }
                    else
                    {
                        // Terminal until the next successful WebLoginMain, which calls
                        // StartTokenKeeper and clears it.
                        TokenInvalid = true;
                        var msg = $"登录已失效（平台返回 {res.code}：{res.message}），请重新登录后再开启自动投注";
                        AppStatus.WarnMessage = msg;
                        ConnNotify.History("⚠ 登录失效", msg);
                        ConnNotify.Popup("登录已失效", msg);
                    }
                    return;
                }

                // 其餘失敗 → 記錄後稍候重試
                string reason = res == null ? $"HTTP {(int)code} 无法解析响应" : $"平台返回 {res.code}：{res.message}";
                // Every other failure (non-OK status, undecodable body, other codes) is logged and
                // retried after the back-off.
                OnRefreshNetworkFail(source, reason);
            }
            finally
            {
                // Runs on every path, including the early return inside the lock, so the lock is
                // never left held.
                Monitor.Exit(_refreshLock);
            }
        }

        /// <summary>
        /// Records a retryable refresh failure. It only sets the back-off time and writes logs; the
        /// token and the modes are unchanged.
        /// </summary>
        private static void OnRefreshNetworkFail(string source, string reason)
        {
            // The count rises until a success or a new login resets it; it only appears in the
            // messages.
            _refreshFailCount++;
            _nextRefreshTry = DateTime.Now.AddSeconds(RefreshRetrySeconds);
            // Only affects the wording: once expired, the history entry suggests logging in again.
            var expired = DateTime.Now >= ExpireTime;   // token 已過期
            WebLog.WebLogAgent.Warn($"[Token] 刷新登入失败 ({source}) 第{_refreshFailCount}次: {reason}");
            ConnNotify.History("⚠ 登录续期失败", $"登录凭证续期失败（第{_refreshFailCount}次，{reason}），{RefreshRetrySeconds}秒后重试" + (expired ? "；凭证已到期，若持续失败请重新登录" : ""));
        }

        /// <summary>
        /// Reads the account balance for the currency in AppStatus.BalanceType into
        /// GlobalState.Account.BankBalance. Any exception is swallowed and leaves the previous
        /// balance.
        /// </summary>
        public override void GetAccountsMem(ConfigurationStatus.LotteryType pType, ConfigurationStatus.SCAccountData pInfo)
        {
            try
            {
                var url = GetAccountsMemLine(pType);
                var urlReferrerStr = GetIndexLine();
                var strReturn = "";
                HttpHelper.GetResponse1(ref strReturn, url, "GET", string.Empty, urlReferrerStr);
                var memInfo = V6Helper.DecodeResult<V6MemberInfo>(strReturn);
                // A BalanceType other than "0", "1" or "3" skips the switch, and a balance of 0 is
                // written.
                decimal balance = 0;
                switch (AppStatus.BalanceType)
                {
                    case "0":
                        // Only the USDT branch is null-safe: a missing account yields 0 here. In
                        // the other branches the exception reaches the empty catch, and the old
                        // balance stays.
                        balance = memInfo?.account?.balance ?? 0;
                        break;
                    case "1":
                        balance = memInfo.account.balance_trx;
                        break;
                    case "3":
                        balance = memInfo.account.balance_cny;
                        break;
                }
                // Converted from decimal to double for the account model.
                GlobalState.Account.BankBalance = (double)balance;
            }
            catch { }
        }

        /// <summary>
        /// Returns the prize for one play, or a colon-separated list for multi-odds plays. It is
        /// computed from the game's pump_rate, the agent's lott_odds and the rule's odds, then
        /// cached per account, lottery type and play. Any failure, including an unmatched rule,
        /// falls back to base.GetPrize.
        /// </summary>
        public override string GetPrize(ConfigurationStatus.LotteryType pType, string playName)
        {
            try
            {
                // Same key format as SoloDic and the lookup in BetsMain, so the two caches stay
                // aligned.
                var key = $"{GlobalState.Account.PTID}_{pType}_{playName}";

                // A cache hit returns without any request, and SoloDic is then not refreshed
                // either.
                if (PrizeStorage.TryGetValue(key, out var prize))
                {
                    return prize;
                }

                var strReturn = string.Empty;
                var url = $"{GetLine()}/api/games/new_lott?limit=299&page=1";
                var urlReferrerStr = GetIndexLine();
                HttpHelper.GetResponse1(ref strReturn, url, "GET", string.Empty, urlReferrerStr);
                var lotteryList = V6Helper.DecodeResult<V6NewLottery>(strReturn);
                var lotteryListOriginalData = strReturn;
                // Only the first successful fetch fills the id map. Later fetches still decode the
                // list but do not change the map.
                V6LotteryMapping = V6LotteryMapping ?? lotteryList.data.ToDictionary(t => t.name, l => l.id);
                var lotteryId = GetBetsLotteryID(pType);

                // GetBetsLotteryID relies on the map just built. If the id is not in the list,
                // game is null and the formula below throws into the catch.
                var game = lotteryList.data.FirstOrDefault(t => t.id.Equals(lotteryId));

                url = $"{GetLine()}/api/agents/i/real/rate";
                HttpHelper.GetResponse1(ref strReturn, url, "GET", string.Empty, urlReferrerStr);
                var rateInfo = V6Helper.DecodeResult<V6RateResult>(strReturn);

                // Base prize = 2000·(0.98 − pump_rate) − (1960 − lott_odds). Example: pump_rate
                // 0.02 and lott_odds 1950 give 2000·0.96 − 10 = 1910. A missing rate result counts
                // lott_odds as 0 (1920 − 1960 = −40). This also sets the inherited Prize field as
                // a side effect.
                Prize = (2000m * (0.98m - game.pump_rate) - (1960 - (rateInfo?.data.lott_odds ?? 0))).ToString();

                url = $"{GetLine()}/api/games/rules";
                HttpHelper.GetResponse1(ref strReturn, url, "GET", string.Empty, urlReferrerStr);
                var config = V6Helper.DecodeResult<V6Rules>(strReturn);
                // Passes the raw response bodies for the debug snapshot; it does nothing unless a
                // debugger is attached.
                DumpRulesOnce(config, strReturn, lotteryListOriginalData);

                // The play's rule id. A play missing from GetPlayMethodID's tables gives "", which
                // matches no rule, so the base prize is returned.
                var ruleId = GetPlayMethodID(pType, playName);

                // The first rule whose id matches, in group and team order, decides the result;
                // the method returns inside this loop.
                foreach (var ruleData in config.data)
                {
                    foreach (var te in ruleData.team)
                    {
                        var rule = te.rule.FirstOrDefault(t => t.id.Equals(ruleId));
                        if (rule == null)
                        {
                            continue;
                        }
                        // Stores the rule's solo_bets threshold under the same key as the prize
                        // cache, replacing any earlier value.
                        if (!SoloDic.TryGetValue(key, out var solo))
                        {
                            SoloDic.Add(key, rule.solo_bets);
                        }
                        else
                        {
                            SoloDic[key] = rule.solo_bets;
                        }
                        // Odds such as "1960|980" produce one prize per alternative, joined with
                        // ":".
                        if (rule.odds.Contains("|"))
                        {
                            var odds = rule.odds.Split('|');
                            var prizes = new List<string>();
                            Console.WriteLine($"[V6YL-GetPrize] playName={playName} rule.id={rule.id} rule.odds={rule.odds} Prize={Prize}");
                            foreach (var o in odds)
                            {
                                // Rules with allow_extra_pump also subtract extra_pump_rate: 0.01
                                // more lowers 1910 by 20 to 1890. The result is the same on every
                                // loop pass.
                                if (rule.allow_extra_pump)
                                {
                                    Prize = (2000m * (0.98m - game.pump_rate - rule.extra_pump_rate) - (1960 - rateInfo.data.lott_odds)).ToString();
                                }
                                // Each odds value scales the base prize by odds/2000. With base
                                // 1910, "1960" gives 1910·0.98 = 1871.8 and "980" gives 935.9.
                                var pr = decimal.Parse(Prize) * (decimal.Parse(o) / 2000);
                                prizes.Add(pr.ToString());
                            }
                            // Example result before reordering: "1871.8:935.9".
                            var mixPrize = string.Join(":", prizes.ToArray());
                            mixPrize = GetMixPrize(pType, playName, mixPrize);
                            Console.WriteLine($"[V6YL-GetPrize] mixPrize result={mixPrize}");
                            // TryAdd keeps any value another call already stored under the key,
                            // but this call's value is still returned.
                            PrizeStorage.TryAdd(key, mixPrize);
                            return mixPrize;
                        }
                        else
                        {
                            // Single-odds rule: same extra-pump adjustment and odds/2000 scaling,
                            // giving one number.
                            if (rule.allow_extra_pump)
                            {
                                Prize = (2000m * (0.98m - game.pump_rate - rule.extra_pump_rate) - (1960 - rateInfo.data.lott_odds)).ToString();
                            }
                            var pr = decimal.Parse(Prize) * (decimal.Parse(rule.odds) / 2000);
                            PrizeStorage.TryAdd(key, pr.ToString());
                            return pr.ToString();
                        }
                    }
                }
            }
            catch { }
            // Reached when no rule matched or an exception occurred. Nothing is cached, so the
            // next call requests again.
            return base.GetPrize(pType, playName);
        }

        // 玩法規則快照（除錯用）: 僅在附加偵錯器時落檔一次到 RunLog 目錄。
        private static void DumpRulesOnce(Models.V6YL.V6Rules config, string rulesRaw, string newLottRaw)
        {
            // Does nothing in normal runs. It writes files only when a debugger is attached, at
            // most once per process, and only if the rules response has data.
            if (!System.Diagnostics.Debugger.IsAttached) return;
            if (_rulesDumped || config?.data == null) return;
            // Set before writing, so a write failure does not cause a retry on later GetPrize
            // calls.
            _rulesDumped = true;
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine($"# {AppInfo.Biaoshi} /api/games/rules {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                sb.AppendLine("id\tactive\tgroup\tteam\tname\tfull_name");
                // One tab-separated row per rule: id, active, group name, team name, rule name and
                // full name. Groups or teams with null lists are skipped.
                foreach (var d in config.data)
                {
                    if (d?.team == null) continue;
                    foreach (var tm in d.team)
                    {
                        if (tm?.rule == null) continue;
                        foreach (var r in tm.rule)
                            sb.AppendLine($"{r.id}\t{r.active}\t{d.name}\t{tm.name}\t{r.name}\t{r.full_name}");
                    }
                }
                // Files go to a RunLog folder under the application base directory, created if
                // missing.
                var dir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RunLog");
                System.IO.Directory.CreateDirectory(dir);
                var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
                // A shared second-resolution stamp ties the text table and the two JSON files of
                // one dump together.
                System.IO.File.WriteAllText(System.IO.Path.Combine(dir, $"rules-{stamp}.txt"), sb.ToString(), System.Text.Encoding.UTF8);
                try
                {
                    // Decodes each raw body to a JToken and writes it out formatted. A failure
                    // here is ignored and leaves the text table in place.
                    System.IO.File.WriteAllText(System.IO.Path.Combine(dir, $"rules-{stamp}.json"), V6Helper.DecodeResult<Newtonsoft.Json.Linq.JToken>(rulesRaw)?.ToString() ?? "", System.Text.Encoding.UTF8);
                    System.IO.File.WriteAllText(System.IO.Path.Combine(dir, $"new_lott-{stamp}.json"), V6Helper.DecodeResult<Newtonsoft.Json.Linq.JToken>(newLottRaw)?.ToString() ?? "", System.Text.Encoding.UTF8);
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Reorders a multi-prize string for SSC dragon-tiger plays whose names lack "新". For
        /// example "1871.8:935.9" becomes "1871.8:1871.8:935.9", with the first prize repeated.
        /// Other plays are returned unchanged.
        /// </summary>
        private string GetMixPrize(ConfigurationStatus.LotteryType pType, string playName, string prize)
        {
            if (GlobalState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GPSSC)
            {
                if (playName.Contains("龙虎") && !playName.Contains("新"))
                {
                    var ps = prize.Split(':');

                    // Uses only the first two parts, so the input needs at least two
                    // colon-separated values.
                    return $"{ps[0]}:{ps[0]}:{ps[1]}";
                }
            }
            return prize;
        }

        /// <summary>
        /// Turns position indexes into the SSC position characters, for example [0, 2, 4] → "万百个".
        /// An index outside 0–4 throws KeyNotFoundException.
        /// </summary>
        public override string GetRXWZString(List<int> pRXWZ)
        {
            var mapping = new Dictionary<int, string>()
            {
                { 0, "万" },{ 1, "千" },{ 2, "百" },{ 3, "十" } ,{ 4, "个" }
            };

            return string.Join("", pRXWZ.Select(t => mapping[t]).ToArray());
        }

        /// <summary>
        /// Passes the response text through unchanged.
        /// </summary>
        public override string vmethod_3(string pResponseText)
        {
            return pResponseText;
        }


        /// <summary>
        /// Counts a bet as successful if the response text contains either "投注成功" or "下注成功". Null
        /// or empty text is a failure.
        /// </summary>
        public override bool CheckReturn(string pResponseText, bool pIsChange)
        {
            if (string.IsNullOrEmpty(pResponseText)) return false;
            return pResponseText.Contains("投注成功") || pResponseText.Contains("下注成功");
        }

        /// <summary>
        /// Wraps a single plan in a list, so single and batch bets follow the same path.
        /// </summary>
        public override bool BetsMain(ConfigurationStatus.SCPlan plan, ref string pHint)
        {
            var pPlanList = new List<ConfigurationStatus.SCPlan>()
            {
                plan
            };
            return BetsMain(pPlanList, ref pHint);
        }

        // 投注送出截止時限: 開獎間隔 0.5 分以下 8 秒, 其餘 20 秒。逾時視同「結果未知」, 不重試。
        protected static int BetDeadlineMs()
        {
            // The deadline is chosen from the configured open interval: 0.5 minutes or less gives
            // 8000 ms, anything longer 20000 ms. If reading the configuration throws, the 20000 ms
            // default is used.
            try
            {
                var openInterval = GlobalState.Configuration.Lottery.OpenInterval;
                return openInterval <= 0.5 ? 8000 : 20000;
            }
            catch
            {
                return 20000;
            }
        }

        /// <summary>
        /// The timeout hint shows whole seconds, "8" or "20", from BetDeadlineMs.
        /// </summary>
        protected static string BetTimeoutHint()
        {
            return $"投注请求超时（{BetDeadlineMs() / 1000}秒未响应），结果未知，本期不再重试，请至平台注单记录确认";
        }

        // 壓縮單開關: 預設關閉, 關閉時一律以明文送出。
        protected virtual bool UseBetContentEnc => false;

        // 大注單日誌: 同時寫入執行日誌檔與即時訊息
        private static void LogBetContentEnc(string msg)
        {
            // Each sink has its own try, so a failure in one log still lets the other write.
            try { AppStatus.RunLogRaw("大注单", msg); } catch { }
            try { WebLog.WebLogAgent.Info("大注单" + msg); } catch { }
        }

        // 建立壓縮單; 不符條件、編碼失敗或自我驗證不符時一律回 null → 呼叫端以明文送出。
        protected Models.V6YL.V6BetContentEnc TryBuildBetContentEnc(ConfigurationStatus.SCPlan plan, string rawContent, string plainContent, int betCount)
        {
            // Checked in order: the encoding switch, then a non-empty plain content longer than
            // PlainThreshold, then a supported lottery group, then a spec for the play. Any miss
            // returns null, and the caller sends plain text.
            if (!UseBetContentEnc || string.IsNullOrEmpty(plainContent) || plainContent.Length <= Utility.V6BetContentEncoder.PlainThreshold) return null;   // 500 字以下維持明文
            string group;
            // Only the SSC, 11X5 and PK10 groups map to encoder group names.
            switch (GlobalState.Configuration.Lottery.Group)
            {
                case ConfigurationStatus.LotteryGroup.GPSSC: group = "SSC"; break;
                case ConfigurationStatus.LotteryGroup.GP11X5: group = "11X5"; break;
                case ConfigurationStatus.LotteryGroup.GPPK10: group = "PK10"; break;
                default: return null;   // 其餘彩種不壓縮
            }
            // Plays without a spec fall back to plain text without a log line.
            if (Utility.V6BetContentEncoder.FindSpec(group, plan.Play) == null) return null;
            try
            {
                string vReason;
                // Encodes the unprefixed numbers (rawContent) and passes the positions separately
                // as plan.RXWZ, so the "万千|" prefix is not inside the packet.
                var enc = Utility.V6BetContentEncoder.TryEncode(group, plan.Play, rawContent, plan.RXWZ, betCount, out vReason);
                if (enc == null)
                {
                    LogBetContentEnc($"以明文送出: {plan.Play} {betCount}注, 明文 {plainContent.Length} 字, {vReason}");
                    return null;   // 編碼失敗
                }
                // Round-trip check: the decoded text must split on commas into exactly betCount
                // entries. Example: 600 bets must decode to 600 entries, or plain text is sent.
                var decoded = Utility.V6BetContentEncoder.Decode(enc, false);   // 解碼驗證(自我驗證)
                if (decoded.Split(new[] { ',' }).Length != betCount)
                {
                    LogBetContentEnc($"以明文送出: {plan.Play} {betCount}注, 压缩后自我验证注数不一致");
                    return null;
                }
                // Packets longer than 2000 characters appear in the log only as their length.
                var dEcho = enc.d.Length <= 2000 ? enc.d : $"({enc.d.Length} 字略)";   // 過長時只記字數
                LogBetContentEnc($"压缩送出: {plan.Play} {betCount}注, 明文 {plainContent.Length} 字 → 压缩包 {enc.d.Length} 字 " +
                                 $"[mo={enc.mo} k={enc.k} b={enc.b} w={enc.w} o={enc.o} cd={enc.cd} cu={enc.cu} cl={enc.cl} pos={enc.pos} n={enc.n} m={enc.m} d={dEcho}]");
                return enc;
            }
            catch (Exception ex)
            {
                LogBetContentEnc($"以明文送出: {plan.Play} {betCount}注, 压缩时发生例外 {ex.Message}");
                return null;   // 保底: 任何編碼/驗證例外一律退回明文
            }
        }

        /// <summary>
        /// Collects one bet content per non-empty number set across all non-simulated plans and
        /// posts them together as one request. Returns true only on a "下注成功" reply, or when nothing
        /// needed sending. Every failure returns false with pHint set, except 401, which starts a
        /// re-login.
        /// </summary>
        public override bool BetsMain(List<ConfigurationStatus.SCPlan> planList, ref string pHint)
        {
            if (planList?.Count == 0) return false;
            try
            {
                // The first plan only gives the bets URL; the game id comes from the loop below.
                var plan = planList[0];
                var url = GetBetsLine(plan.Type);
                var strReturn = "";
                var url_lottery_id = string.Empty;

                var bet_contents = new List<V6BetContent>();
                decimal totalBet = 0;
                var totalBetsNums = 0;
                foreach (var s in planList)
                {
                    // Simulated (IsMNBets) plans are never sent, and they do not set the game id
                    // either.
                    if (s.IsMNBets) continue;

                    // Overwritten on each plan, so the request uses the game id of the last
                    // non-simulated plan.
                    url_lottery_id = GetBetsLotteryID(s.Type);

                    var dic = s.NumberDic;
                    foreach (var k in dic.Keys)
                    {
                        var content = dic[k];
                        foreach (var s2 in content.Keys)
                        {
                            // Number sets that IsNumberEmpty reports empty produce no bet content.
                            if (s.IsNumberEmpty(s2, true))
                            {
                                continue;
                            }
                            var method_id = GetPlayMethodID(s.Type, s.Play);
                            var code = s.GetPTNumberList(content[s2]);
                            // The bet count comes from the numbers, the play and the positions.
                            // The amount is multiple × count × unit, for example 2 × 10 × 2 = 40.
                            var code_nums = CommonHelper.GetBetsCodeCount(code, s.Play, s.RXWZ);
                            var times = (decimal)s.AutoTimes(s2, true);
                            var unit_money = GetUnitMoney(s.UnitType);
                            var betMoney = times * code_nums * unit_money;
                            var solo_times = 0;
                            var key = $"{GlobalState.Account.PTID}_{s.Type}_{s.Play}";
                            // On a miss, solo_times stays 0 and solo is false. SoloDic is filled
                            // by GetPrize, which this loop calls only further down.
                            SoloDic.TryGetValue(key, out solo_times);
                            var solo = false;
                            // With solo_bets 100, a set of 80 bets is sent with solo=true; a set
                            // of 120 is not.
                            if (solo_times > 0 && code_nums <= solo_times)
                            {
                                solo = true;
                            }
                            var nlist = GetNumberList1(code, s.Play);
                            // The unprefixed numbers are kept for the encoder, before the position
                            // prefix is added for plain text.
                            var rawContent = nlist;   // 未加位置前綴的號碼
                            // SSC "任" plays other than 直选复式 get a position prefix, for example
                            // RXWZ [0,1] and "12,34" → "万千|12,34".
                            if (GlobalState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GPSSC && s.Play.Contains("任")
                                && !s.Play.Contains("直选复式"))
                            {
                                nlist = GetRXWZString(s.RXWZ) + "|" + nlist;
                            }
                            var betEnc = TryBuildBetContentEnc(s, rawContent, nlist, code_nums);
                            // Uses the cached prize after the first call. A colon list reports its
                            // smallest part, so "1871.8:935.9" gives min_single_bet_bonus 935.9.
                            var prize = GetPrize(s.Type, s.Play);
                            var minSingleBetBonus = 0m;
                            if (prize.Contains(":"))
                            {
                                var tt = prize.Split(':');
                                minSingleBetBonus = tt.Select(t => decimal.Parse(t)).Min();
                            }
                            else
                            {
                                minSingleBetBonus = decimal.Parse(prize);
                            }
                            // Exactly one of bet_content or bet_content_enc carries the numbers.
                            var bet_content = new V6BetContent
                            {
                                rule_id = method_id,
                                bet_content = betEnc == null ? nlist : null,   // 壓縮單時不送明文
                                bet_content_enc = betEnc,
                                amount_unit = unit_money,
                                bets_nums = code_nums,
                                multiple = times.ToString(),
                                bet_amount = betMoney,
                                solo = solo,
                                min_single_bet_bonus = minSingleBetBonus,
                            };
                            // These totals are added up but not placed in the request.
                            totalBet += betMoney;
                            totalBetsNums += code_nums;
                            bet_contents.Add(bet_content);
                        }
                    }
                }
                // When all plans are simulated or empty, nothing is posted and the result is
                // reported as success.
                if (bet_contents.Count == 0)
                {
                    pHint = "投注成功";
                    return true;
                }
                // int.Parse throws if the game id is empty or not numeric; the outer catch turns
                // that into a false result with the exception message as hint.
                var postData = new V6BetInput
                {
                    auto_type = BetAutoType,
                    game_id = int.Parse(url_lottery_id),
                    currency = int.Parse(AppStatus.BalanceType),
                    bet_contents = bet_contents,
                    bet_multiple = new List<V6BetMultiple>()
                };
                // Sent with both the global bet timeout and BetDeadlineMs. A RequestTimeout status
                // is treated as the deadline having expired.
                var statusCode = HttpHelper.GetResponse1WithDeadline(ref strReturn, url, "POST",
                    V6Helper.EncodeData(postData.ToJson()), url, GlobalState.BetTimeout, BetDeadlineMs(), true);
                // A timed-out bet is not resent, because the platform may already have booked it.
                if (statusCode == HttpStatusCode.RequestTimeout)
                {
                    // 逾時視同「結果未知」, 不重試(平台可能已受理)
                    pHint = BetTimeoutHint();
                    WebLog.WebLogAgent.Error("投注报错: " + GlobalState.Platform.Expect + " " + pHint);
                    return false;
                }
                V6BetResult result = null;
                try
                {
                    // Decoding is attempted before the status checks, so an error message is
                    // available for non-OK replies. A decode failure leaves result null.
                    result = V6Helper.DecodeResult<V6BetResult>(strReturn);
                }
                catch (Exception) { }

                if (statusCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 triggers a re-login with the response text and returns false without
                    // setting pHint.
                    AgainLoginMain(GlobalState.Configuration.Lottery.Type, strReturn);
                    return false;
                }
                else if (statusCode != HttpStatusCode.OK)
                {
                    // For other non-OK statuses the platform's message becomes the hint, or an
                    // empty string if the body did not decode.
                    var msg = "";
                    if (result != null)
                    {
                        msg = result.message;
                    }
                    pHint = msg;
                    WebLog.WebLogAgent.Error("投注报错: " + GlobalState.Platform.Expect + " " + strReturn);
                    return false;
                }
                else if (result == null)
                {
                    pHint = "投注回应无法解析，结果未知，请至平台注单记录确认";
                    WebLog.WebLogAgent.Error("投注报错: " + GlobalState.Platform.Expect + " " + strReturn);
                    return false;
                }
                else if (!result.message.Contains("下注成功"))
                {
                    // A 200 reply without "下注成功" in its message is a rejection, and its message
                    // becomes the hint.
                    pHint = result.message;
                    return false;
                }
                else
                {
                    pHint = "投注成功";
                    // 平台實際入帳期號可能與送出期號不同, 依回應的 periods 改記。
                    AdoptResponsePeriods(planList, result.periods);
                    return true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.Write(ex.ToString(), "");
                WebLog.WebLogAgent.Error("投注报错: " + ex.Message + " " + ex.StackTrace);
                pHint = ex.Message;
                return false;
            }
        }

        // 若平台回應的 periods 與本地 BeginExpect 不一致則改記平台期號
        protected void AdoptResponsePeriods(List<ConfigurationStatus.SCPlan> planList, string pResponsePeriods)
        {
            // Replaces BeginExpect and EndExpect with the period from the response, but only for
            // non-simulated plans whose local period has the same length and differs. Exceptions
            // are only logged.
            try
            {
                if (string.IsNullOrEmpty(pResponsePeriods) || planList == null) return;
                // Both sides are compared after FormatExpect has normalised the response value;
                // the local value is used as stored.
                string resp = Utility.V6Helper.FormatExpect(pResponsePeriods);
                if (string.IsNullOrEmpty(resp)) return;
                foreach (var p in planList)
                {
                    if (p == null || p.IsMNBets) continue;
                    string local = p.BeginExpect ?? "";
                    // Example: local "1234567" and response "1234568" are re-stamped; "1234567"
                    // against "20001234567" is left alone because the lengths differ.
                    if (local == resp) continue;
                    if (local.Length != resp.Length) continue;   // 期號格式不同, 不調整
                    TestSkip.Trace(local, p.FNName, "回應期號改投", local + "→" + resp + " (平台以回應 periods 入帳)");
                    WebLog.WebLogAgent.Warn($"[V6 期號] 方案【{p.FNName}】以 {local} 送單, 平台入帳 {resp}, 已改記 {resp}");
                    // Start and end are both set to the response period, so the plan is treated as
                    // a single-period bet.
                    p.BeginExpect = resp;
                    p.EndExpect = resp;   // 單期投注: 起止同期
                    // Holds the last period adopted for any plan; it is left unchanged when no
                    // plan needed adjusting.
                    this.LastAdoptedPeriods = resp;
                }
            }
            catch (Exception pe) { WebLog.WebLogAgent.Warn("[V6 期號] AdoptResponsePeriods 例外: " + pe.Message); }
        }

        /// <summary>
        /// Formats the platform's number list by lottery group and play. SSC single-bet plays join
        /// entries with commas and drop "*". SSC 定位胆 fills one of five comma-separated slots. Other
        /// plays comma-join, with spaces removed where the branch does so. Combinations not covered
        /// return "".
        /// </summary>
        public override string GetNumberList1(List<string> pNumberList, string playName, List<int> pRXWZ = null)
        {
            var strReturn = "";
            if (GlobalState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GPSSC)
            {
                // Each entry is rebuilt from its characters and comma-joined, for example
                // ["123","456"] → "123,456". Asterisks are then removed from the whole string.
                if (CommonHelper.IsSingleBetPlay(playName))
                {
                    var list = new List<string>();
                    for (var i = 0; i < pNumberList.Count; ++i)
                    {
                        var item = pNumberList[i];
                        item = string.Join("", item.ToCharArray().Select(t => t.ToString()).ToArray());
                        list.Add(item);
                    }
                    strReturn = CommonHelper.Join(list, ",");
                    strReturn = strReturn.Replace("*", "");
                }
                else if (playName.Contains("定位胆"))
                {
                    // The five comma slots follow 万, 千, 百, 十, 个, and all selected digits go into
                    // one slot. Example: 千 with ["1","3"] → ",13,,,". A name with none of these
                    // characters returns "".
                    if (playName.Contains("万"))
                    {
                        // Example: 万 with ["1","3"] gives "13,,,,", the first slot filled and four
                        // empty ones after it.
                        strReturn = string.Join("", pNumberList.ToArray()) + ",,,,";
                    }
                    else if (playName.Contains("千"))
                    {
                        strReturn = "," + string.Join("", pNumberList.ToArray()) + ",,,";
                    }
                    else if (playName.Contains("百"))
                    {
                        strReturn = ",," + string.Join("", pNumberList.ToArray()) + ",,";
                    }
                    else if (playName.Contains("十"))
                    {
                        strReturn = ",,," + string.Join("", pNumberList.ToArray()) + ",";
                    }
                    else if (playName.Contains("个"))
                    {
                        strReturn = ",,,," + string.Join("", pNumberList.ToArray());
                    }
                }
                else
                {
                    // Any other SSC play is a comma-join of the entries as given.
                    strReturn = string.Join(",", pNumberList.ToArray());
                }
            }
            else if (GlobalState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GP11X5)
            {
                // 11X5 compound entries lose their spaces, for example "01 02" → "0102".
                // Single-bet entries keep them. 11X5 plays that are neither return "".
                if (CommonHelper.IsCompoundPlay(playName))
                {
                    var works = pNumberList.Select(t => t.Replace(" ", ""));
                    strReturn = string.Join(",", works.ToArray());
                }
                else if (CommonHelper.IsSingleBetPlay(playName))
                {
                    strReturn = string.Join(",", pNumberList.ToArray());
                }
            }
            else if (GlobalState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GPPK10)
            {
                // All three PK10 branches produce the same result: spaces stripped, entries
                // comma-joined.
                if (CommonHelper.IsCompoundPlay(playName))
                {
                    var works = pNumberList.Select(t => t.Replace(" ", ""));
                    strReturn = string.Join(",", works.ToArray());
                }
                else if (CommonHelper.IsSingleBetPlay(playName))
                {
                    var works = pNumberList.Select(t => t.Replace(" ", ""));
                    strReturn = string.Join(",", works.ToArray());
                }
                else
                {
                    var works = pNumberList.Select(t => t.Replace(" ", ""));
                    strReturn = string.Join(",", works.ToArray());
                }
            }
            else if (GlobalState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GP3D)
            {
                // 3D entries are comma-joined as given. Lottery groups not handled above return
                // "".
                strReturn = string.Join(",", pNumberList.ToArray());
            }
            return strReturn;
        }

        /// <summary>
        /// Maps the group and the play name to the platform's rule id. A name missing from the
        /// group's table returns "", which makes GetPrize fall back to the base prize. The bet
        /// itself is still built with an empty rule_id.
        /// </summary>
        public override string GetPlayMethodID(ConfigurationStatus.LotteryType pType, string playName)
        {
            var ret = "";
            if (GlobalState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GPSSC)
            {
                // Exact-match table for SSC; the play names must match these strings character for
                // character.
                switch (playName)
                {
                    case "前三直选复式":
                        ret = "1";
                        break;
                    case "前三直选单式":
                        ret = "2";
                        break;
                    case "前三组三复式":
                        ret = "6";
                        break;
                    case "前三组六复式":
                        ret = "7";
                        break;
                    case "前三组选包胆":
                        ret = "9";
                        break;
                    case "前三混合组选":
                        ret = "10";
                        break;
                    case "中三直选复式":
                        ret = "14";
                        break;
                    case "中三直选单式":
                        ret = "15";
                        break;
                    case "中三组三复式":
                        ret = "19";
                        break;
                    case "中三组六复式":
                        ret = "20";
                        break;
                    case "中三组选包胆":
                        ret = "22";
                        break;
                    case "中三混合组选":
                        ret = "23";
                        break;
                    case "后三直选复式":
                        ret = "26";
                        break;
                    case "后三直选单式":
                        ret = "27";
                        break;
                    case "后三组三复式":
                        ret = "31";
                        break;
                    case "后三组六复式":
                        ret = "32";
                        break;
                    case "后三组选包胆":
                        ret = "34";
                        break;
                    case "后三混合组选":
                        ret = "35";
                        break;
                    case "前二直选复式":
                        ret = "38";
                        break;
                    case "前二直选单式":
                        ret = "39";
                        break;
                    case "前二组选复式":
                        ret = "42";
                        break;
                    case "前二组选单式":
                        ret = "43";
                        break;
                    case "前二组选包胆":
                        ret = "45";
                        break;
                    case "后二直选复式":
                        ret = "46";
                        break;
                    case "后二直选单式":
                        ret = "47";
                        break;
                    case "后二组选复式":
                        ret = "50";
                        break;
                    case "后二组选单式":
                        ret = "51";
                        break;
                    case "后二组选包胆":
                        ret = "53";
                        break;
                    case "不定位前三一码":
                        ret = "113";
                        break;
                    case "不定位前三二码":
                        ret = "114";
                        break;
                    case "不定位中三一码":
                        ret = "115";
                        break;
                    case "不定位中三二码":
                        ret = "116";
                        break;
                    case "不定位后三一码":
                        ret = "117";
                        break;
                    case "不定位后三二码":
                        ret = "118";
                        break;
                    case "后四直选单式":
                        ret = "128";
                        break;
                    case "后四直选复式":
                        ret = "127";
                        break;
                    case "后四组选24":
                        ret = "130";
                        break;
                    case "后四组选12":
                        ret = "131";
                        break;
                    case "后四组选6":
                        ret = "132";
                        break;
                    case "后四组选4":
                        ret = "133";
                        break;
                    case "五星直选单式":
                        ret = "154";
                        break;
                    case "五星直选复式":
                        ret = "153";
                        break;
                    case "五星组选120":
                        ret = "156";
                        break;
                    case "不定位前四一码":
                        ret = "146";
                        break;
                    case "不定位前四二码":
                        ret = "147";
                        break;
                    case "不定位后四一码":
                        ret = "148";
                        break;
                    case "不定位后四二码":
                        ret = "149";
                        break;
                    case "不定位五星一码":
                        ret = "150";
                        break;
                    case "不定位五星二码":
                        ret = "151";
                        break;
                    case "不定位五星三码":
                        ret = "152";
                        break;
                    case "龙虎万千":
                        ret = "54";
                        break;
                    case "龙虎万百":
                        ret = "55";
                        break;
                    case "龙虎万十":
                        ret = "56";
                        break;
                    case "龙虎万个":
                        ret = "57";
                        break;
                    case "龙虎千百":
                        ret = "58";
                        break;
                    case "龙虎千十":
                        ret = "59";
                        break;
                    case "龙虎千个":
                        ret = "60";
                        break;
                    case "龙虎百十":
                        ret = "61";
                        break;
                    case "龙虎百个":
                        ret = "62";
                        break;
                    case "龙虎十个":
                        ret = "63";
                        break;
                    case "新龙虎万千":
                        ret = "64";
                        break;
                    case "新龙虎万百":
                        ret = "65";
                        break;
                    case "新龙虎万十":
                        ret = "66";
                        break;
                    case "新龙虎万个":
                        ret = "67";
                        break;
                    case "新龙虎千百":
                        ret = "68";
                        break;
                    case "新龙虎千十":
                        ret = "69";
                        break;
                    case "新龙虎千个":
                        ret = "70";
                        break;
                    case "新龙虎百十":
                        ret = "71";
                        break;
                    case "新龙虎百个":
                        ret = "72";
                        break;
                    case "新龙虎十个":
                        ret = "73";
                        break;
                    case "任二直选复式":
                        ret = "74";
                        break;
                    case "任二直选单式":
                        ret = "75";
                        break;
                    case "任二直选和值":
                        ret = "76";
                        break;
                    case "任二组选复式":
                        ret = "77";
                        break;
                    case "任二组选单式":
                        ret = "78";
                        break;
                    case "任二组选和值":
                        ret = "79";
                        break;
                    case "任三直选复式":
                        ret = "80";
                        break;
                    case "任三直选单式":
                        ret = "81";
                        break;
                    case "任三直选和值":
                        ret = "82";
                        break;
                    case "任三组三复式":
                        ret = "83";
                        break;
                    case "任三组三单式":
                        ret = "84";
                        break;
                    case "任三组六复式":
                        ret = "85";
                        break;
                    case "任三组六单式":
                        ret = "86";
                        break;
                    case "任三混合组选":
                        ret = "87";
                        break;
                    case "任三组选和值":
                        ret = "88";
                        break;
                    case "任四直选单式":
                        ret = "142";
                        break;
                    case "任四直选复式":
                        ret = "141";
                        break;
                    case "趣味一帆风顺":
                        ret = "162";
                        break;
                    case "趣味好事成双":
                        ret = "163";
                        break;
                    case "任四组选6":
                        ret = "145";
                        break;
                    case "任四组选12":
                        ret = "144";
                        break;
                    case "任四组选24":
                        ret = "143";
                        break;
                    case "五星组选60":
                        ret = "157";
                        break;
                    case "五星和值大小单双":
                        // Mapped explicitly to "", the same result as an unlisted play.
                        ret = "";
                        break;
                }

                // Applied after the switch, so every SSC play name containing "定位胆" uses rule 13,
                // whatever the switch set.
                if (playName.Contains("定位胆"))
                {
                    ret = "13";
                }
            }
            else if (GlobalState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GP11X5)
            {
                switch (playName)
                {
                    // All 11X5 定位胆 variants share rule 174; GetNumberList1 returns "" for them
                    // unless IsCompoundPlay or IsSingleBetPlay accepts the name.
                    case "定位胆定位胆":
                    case "定位胆第一位":
                    case "定位胆第二位":
                    case "定位胆第三位":
                    case "定位胆第四位":
                    case "定位胆第五位":
                        ret = "174";
                        break;
                    case "前三直选单式":
                        ret = "167";
                        break;
                    case "前二直选单式":
                        ret = "171";
                        break;
                    case "任选复式一中一":
                        ret = "176";
                        break;
                    case "任选复式二中二":
                        ret = "177";
                        break;
                    case "任选复式三中三":
                        ret = "178";
                        break;
                    case "任选复式四中四":
                        ret = "179";
                        break;
                    case "任选复式五中五":
                        ret = "180";
                        break;
                    case "任选单式一中一":
                        ret = "184";
                        break;
                    case "任选单式二中二":
                        ret = "185";
                        break;
                    case "任选单式三中三":
                        ret = "186";
                        break;
                    case "任选单式四中四":
                        ret = "187";
                        break;
                    case "任选单式五中五":
                        ret = "188";
                        break;
                }
            }
            else if (GlobalState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GPPK10)
            {
                switch (playName)
                {
                    case "猜前三单式":
                        ret = "196";
                        break;
                    case "猜前三复式":
                        ret = "195";
                        break;
                    case "猜前二单式":
                        ret = "194";
                        break;
                    case "猜前二复式":
                        ret = "193";
                        break;
                    case "猜前四单式":
                        ret = "198";
                        break;
                    case "猜前四复式":
                        ret = "197";
                        break;
                    case "猜前五单式":
                        ret = "200";
                        break;
                    case "猜前五复式":
                        ret = "199";
                        break;
                    // PK10 names not in the table use rule 201 if they contain "定位胆", and ""
                    // otherwise.
                    default:
                        if (playName.Contains("定位胆"))
                        {
                            ret = "201";
                        }
                        break;
                }
            }
            else if (GlobalState.Configuration.Lottery.Group == ConfigurationStatus.LotteryGroup.GP3D)
            {
                // 3D table. The keys repeat the group name in the play name, for example "和值和值".
                switch (playName)
                {
                    case "和值和值":
                        ret = "224";
                        break;
                    case "三同号单选三同号单选":
                        ret = "228";
                        break;
                    case "三不同号标准":
                        ret = "229";
                        break;
                    case "二同号复选二同号复选":
                        ret = "226";
                        break;
                    case "二不同号标准":
                        ret = "227";
                        break;
                    case "二同号单选复式":
                        ret = "225";
                        break;
                    case "单号复选单号复选":
                        ret = "232";
                        break;
                }
            }
            // Lottery groups not covered above always return "".
            return ret;
        }

        /// <summary>
        /// Resolves the game id from the configured lottery name through V6LotteryMapping, after
        /// translating display names via LotteryNameMapping. The indexer throws if the name is
        /// missing, and the calling methods catch that. The account's configured mapping by lottery
        /// type is used only while V6LotteryMapping is still null.
        /// </summary>
        public override string GetBetsLotteryID(ConfigurationStatus.LotteryType pType)
        {
            var name = GlobalState.Configuration.Lottery.Name;
            // Translated names such as "波场1分彩03开奖" are looked up as "波场一分彩"; any other name is
            // looked up as written.
            if (LotteryNameMapping.TryGetValue(name, out var gameName))
            {
                if (V6LotteryMapping != null) return V6LotteryMapping[gameName];
            }
            else
            {
                if (V6LotteryMapping != null) return V6LotteryMapping[name];
            }

            // If the type is not in the configured mapping either, game_id is null, and BetsMain's
            // int.Parse then throws into its catch.
            GlobalState.Account.Configuration.LotteryPlatformMapping.TryGetValue(pType.ToString(), out var game_id);
            return game_id;
        }

        /// <summary>
        /// pType is ignored; every lottery type uses the same bet-record endpoint.
        /// </summary>
        public override string GetBetRecordLine(ConfigurationStatus.LotteryType pType)
        {
            return $"{GetLine()}/api/web_bets/";
        }
    }
}
