/*
 * Runs the V6YL client end to end against a local platform service supplied by PlatformFixture,
 * one instance shared by the whole class through IClassFixture. Each test begins with Connect,
 * which resets the static client state, gets a platform base URL for options such as --captcha,
 * --google or --encrypt, and makes the new V6YL the global platform. Login, Balance and Bet then
 * make the same calls the program makes. SetPrivate lets a test move the client's private refresh
 * times, and AnswerInputBox answers its modal Google-code prompt. Expected hints are the codes or
 * messages the platform replies with, for example 40091 when no captcha answer is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IntelligentPlanning.Utility;
using Xunit;
using static IntelligentPlanning.ConfigurationStatus;

namespace IntelligentPlanning.Tests
{
    // 程序的 V6YL 对平台替身
    public class OnlineTests : IClassFixture<PlatformFixture>
    {
        /// <summary>
        /// These are the platform's own switches. With tencent, the login must carry ticket and
        /// rand_str; with --google, it must carry 246810 as google_code.
        /// </summary>
        private const string Tencent = "--captcha tencent", Google = "--google 246810";
        private readonly PlatformFixture _platform;

        public OnlineTests(PlatformFixture platform)
        {
            _platform = platform;
        }

        // 与启动程序相同地设定全局状态
        private V6YL Connect(string options = "", string user = "demo", LotteryGroup group = LotteryGroup.GPSSC, string lottery = "哈希一分彩")
        {
            // Statics that other tests may have changed are reset here, because they outlive a
            // single test just as the shared fixture does.
            V6Helper.IsEncrypt = false;
            AppStatus.BalanceType = "0";
            AppStatus.V8CaptchaReturn = null;
            GlobalState.Configuration = new ConfigurationStatus { Lottery = { Name = lottery, Group = group } };
            GlobalState.Account = new SCAccountData { PTID = user, PTPW = "secret" };
            var v6 = new V6YL { Line = _platform.Start(options) };
            GlobalState.Platform = v6;
            return v6;
        }

        private static string Login(V6YL v6, string password = "secret")
        {
            var hint = "";
            // On failure the hint holds the platform's code or message. PTLoginStatus is set from
            // the result, so later calls see whether the client is logged in.
            v6.PTLoginStatus = v6.WebLoginMain(GlobalState.Account.PTID, password, ref hint);
            return v6.PTLoginStatus ? "ok" : hint;
        }

        private static double Balance(V6YL v6)
        {
            // The result lands in GlobalState.Account, and which currency it reflects follows
            // AppStatus.BalanceType at the time of the call, as BalanceByCurrency relies on.
            v6.GetAccountsMem(LotteryType.V6HASHFFC, GlobalState.Account);
            return GlobalState.Account.BankBalance;
        }

        private static SCPlan Plan(string play, string numbers, double times = 1, string expect = "19990101-0001")
        {
            // Begin and end are the same period, and both the numbers and the times are stored
            // under plan key "1". The default period is one the platform never issues, so a test
            // can see whether it was replaced.
            var plan = new SCPlan { FNName = "测试", Type = LotteryType.V6HASHFFC, Play = play, BeginExpect = expect, EndExpect = expect };
            plan.NumberDic[expect] = new Dictionary<string, string> { { "1", numbers } };
            plan.TimesDic["1"] = times;
            return plan;
        }

        // 与启动程序相同：先取奖金（载入游戏表）再投注
        private static (bool Ok, string Hint) Bet(V6YL v6, SCPlan plan)
        {
            v6.GetPrize(plan.Type, plan.Play);
            var hint = "";
            return (v6.BetsMain(plan, ref hint), hint);
        }

        private static void SetPrivate(string name, object value)
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Static;
            // Tries a static non-public property first, then a field. A name that is neither makes
            // GetField return null, and SetValue then throws NullReferenceException.
            if (typeof(V6YL).GetProperty(name, flags) != null) typeof(V6YL).GetProperty(name, flags).SetValue(null, value);
            else typeof(V6YL).GetField(name, flags).SetValue(null, value);
        }

        // 在模态输入框出现时填入文字并确定
        private static void AnswerInputBox(string text)
        {
            // Must be hooked before the call that opens the box, because the modal dialog blocks
            // the test thread while its message loop raises Application.Idle. The first time a
            // visible form exists, the handler unhooks itself so it answers only once. It then
            // fills the first TextBox and sets DialogResult to OK, which closes the dialog.
            EventHandler idle = null;
            idle = (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                Application.Idle -= idle;
                form.Controls.OfType<TextBox>().First().Text = text;
                form.DialogResult = DialogResult.OK;
            };
            Application.Idle += idle;
        }

        [Fact]
        public void LoginSetsTokenAndOpensSocket()
        {
            var v6 = Connect();
            // Cleared first, so the StartsWith check proves that this login wrote the token.
            HttpHelper.BetsTokenValue = null;
            Assert.Equal("ok", Login(v6));
            Assert.StartsWith("Bearer ", HttpHelper.BetsTokenValue);
            Assert.True(WebSocketHelper.IsConnected());
        }

        [Fact]
        public void LoginRefusesWrongPasswordAndMissingCaptcha()
        {
            var v6 = Connect(Tencent);
            // With no captcha answer, the platform refuses with 40091 before it looks at the
            // password.
            Assert.Equal("40091", Login(v6));
            AppStatus.V8CaptchaReturn = CaptchaStandIn.Solve(V6Helper.GetCaptchaConfig());
            Assert.Equal("用户名或密码错误", Login(v6, "wrong"));
            // A failed login is expected to use up the captcha answer, so a fresh one must be
            // solved before the next attempt.
            Assert.Null(AppStatus.V8CaptchaReturn);
            AppStatus.V8CaptchaReturn = CaptchaStandIn.Solve(V6Helper.GetCaptchaConfig());
            Assert.Equal("ok", Login(v6));
        }

        [Fact]
        public void LoginAsksForGoogleCode()
        {
            var v6 = Connect(Google);
            AnswerInputBox("1");
            Assert.Equal("谷歌验证码错误", Login(v6));
            AnswerInputBox("246810");
            Assert.Equal("ok", Login(v6));
        }

        [Fact]
        public void CaptchaConfigFollowsPlatform()
        {
            Connect();
            Assert.False(V6Helper.IsCaptcha());
            // Appending /missing makes the app_id request fail, and GetCaptchaConfig is then
            // expected to return null rather than throw.
            Connect().Line += "/missing";
            Assert.Null(V6Helper.GetCaptchaConfig());
            Connect(Tencent);
            var config = V6Helper.GetCaptchaConfig();
            Assert.Equal("tencent", config.Provider);
            // For this option the platform sends scene_id "scene-tencent".
            Assert.NotEqual("", config.SceneId);
        }

        [Fact]
        public void EncryptedPlatformLogsInReadsBalanceAndBets()
        {
            // The platform wraps every reply in x_data encrypted with V6Helper.Key, and logging in
            // is expected to switch IsEncrypt on.
            var v6 = Connect("--encrypt " + V6Helper.Key, "saver");
            Assert.Equal("ok", Login(v6));
            Assert.True(V6Helper.IsEncrypt);
            Assert.Equal(750, Balance(v6));
            Assert.Equal((true, "投注成功"), Bet(v6, Plan("后二直选单式", "12,34")));
            // Two 后二直选单式 entries at times 1 are expected to cost 4.
            Assert.Equal(746, Balance(v6));
        }

        [Fact]
        public void RefreshSwapsTokenNearExpiryAndSwitchesToUnavailableOn40010()
        {
            var v6 = Connect();
            Assert.Equal("ok", Login(v6));
            var token = HttpHelper.BetsTokenValue;
            v6.DoRefreshToken();
            Assert.Equal(token, HttpHelper.BetsTokenValue);   // 未到刷新窗口

            // Ten minutes to expiry puts the client inside its refresh window for the rest of the
            // test.
            SetPrivate("ExpireTime", DateTime.Now.AddMinutes(10));
            var line = v6.Line;
            v6.Line = "http://127.0.0.1:1";   // 网络失败：30 秒后再试
            v6.DoRefreshToken();
            Assert.Contains("30秒后重试", ConnNotify.Entries.Last().Message);
            v6.Line = line;
            // The line is restored, but the retry delay set by the failure still holds, so the
            // token must not change yet.
            v6.DoRefreshToken();
            Assert.Equal(token, HttpHelper.BetsTokenValue);

            // Clearing the retry time lets the refresh go through. The platform drops the old
            // token when it issues a new one, so a working balance call proves the client now uses
            // the new token.
            SetPrivate("_nextRefreshTry", DateTime.MinValue);
            v6.DoRefreshToken();
            Assert.NotEqual(token, HttpHelper.BetsTokenValue);
            Assert.True(Balance(v6) > 0);   // 新令牌可用

            // An unknown refresh token makes the platform reply 40010. The client must then mark
            // refresh as unavailable without treating the current token as invalid.
            SetPrivate("RefreshToken", "unknown");
            SetPrivate("ExpireTime", DateTime.Now.AddMinutes(10));
            v6.DoRefreshToken();
            Assert.True(V6YL.RefreshUnavailable);
            Assert.False(V6YL.TokenInvalid);
            Assert.Contains("40010", AppStatus.WarnMessage);
            Assert.Equal("⚠ 登录续期失败", ConnNotify.Entries.Last().Title);
        }

        [Fact]
        public void BalanceByCurrency()
        {
            var v6 = Connect(user: "saver");
            Assert.Equal("ok", Login(v6));
            // The platform credits every account with the same amount in currencies 0, 1 and 3, so
            // each BalanceType must read 750.
            foreach (var currency in new[] { "0", "1", "3" })
            {
                AppStatus.BalanceType = currency;
                Assert.Equal(750, Balance(v6));
            }
            Assert.Equal(new[] { "USDT", "TRX", "CNY" }, v6.GetBalanceTypeDic().Values);
        }

        [Fact]
        public void PrizeFromPumpRateAgentOddsAndRuleOdds()
        {
            var v6 = Connect();
            Assert.Equal("ok", Login(v6));
            SetPrivate("V6LotteryMapping", null);   // 首次取奖金时尚无游戏表
            // 2000 × (0.98 − 0.01) − (1960 − 1950) = 1930，再乘 赔率 ÷ 2000
            Assert.Equal(1930m, decimal.Parse(v6.GetPrize(LotteryType.V6HASHFFC, "前三直选单式")));
            // The platform's odds for 龙虎万千 are 2 × 100 ÷ 45 = 4.444 and 2 × 100 ÷ 10 = 20. Times
            // 1930 ÷ 2000, they give 4.28846 and 19.3, and the first value is expected twice.
            Assert.Equal(new[] { 4.28846m, 4.28846m, 19.3m }, v6.GetPrize(LotteryType.V6HASHFFC, "龙虎万千").Split(':').Select(decimal.Parse));
        }

        [Fact]
        public void BetsTakeMoneyAndAdoptPlatformPeriod()
        {
            var v6 = Connect();
            Assert.Equal("ok", Login(v6));
            var before = Balance(v6);
            var plan = Plan("前三直选单式", "123,456", 2);
            Assert.Equal((true, "投注成功"), Bet(v6, plan));
            // Two entries at times 2 are expected to cost 8.
            Assert.Equal(before - 8, Balance(v6));
            // The period returned by the platform, in yyyyMMdd-NNNN form, must replace the plan's
            // own period at both begin and end.
            Assert.Matches(@"^\d{8}-\d{4}$", plan.BeginExpect);
            Assert.NotEqual("19990101-0001", plan.BeginExpect);
            Assert.Equal(plan.BeginExpect, plan.EndExpect);
        }

        [Fact]
        public void BetsReportRefusalAndLogInAgainOn401()
        {
            var v6 = Connect(group: LotteryGroup.GP11X5, lottery: "极速11选5");
            Assert.Equal("ok", Login(v6));
            // 任选复式五中五 over 7 numbers is C(7,5) = 21 bets, and at 10000 times this exceeds the
            // balance, so the platform's 余额不足 message comes back as the hint.
            Assert.Equal((false, "余额不足"), Bet(v6, Plan("任选复式五中五", "01 02 03 04 05 06 07", 10000)));

            // An unknown bearer token gets 401 from the platform. The first bet is expected to
            // fail but leave the client logged in again with a new token, so the repeated bet
            // succeeds.
            HttpHelper.BetsTokenValue = "Bearer expired";
            v6.PTLoginStatus = false;
            Assert.False(Bet(v6, Plan("定位胆第一位", "01,,,,")).Ok);
            Assert.True(v6.PTLoginStatus);
            Assert.NotEqual("Bearer expired", HttpHelper.BetsTokenValue);
            Assert.Equal((true, "投注成功"), Bet(v6, Plan("定位胆第一位", "01,,,,")));
        }

        [Fact]
        public void StartLogsInBetsAndReportsBalance()
        {
            var line = _platform.Start("");
            // An SHYL start is expected to exit with 1. The V8YL start, with account and plan
            // given as arguments, is expected to exit with 0.
            Assert.Equal(1, Program.Main(new[] { "platform=SHYL", "line=" + line }));
            Assert.Equal(0, Program.Main(new[] { "platform=V8YL", "line=" + line, "user=cli", "password=secret", "lottery=波场1分彩00区块",
                "play=前三直选单式", "numbers=123,456", "times=2", "expect=19990101-0001" }));
            var v6 = Connect(user: "cli");
            Assert.Equal("ok", Login(v6));
            // Logging in as cli afterwards reads the balance left by the bet that Main placed.
            Assert.Equal(492, Balance(v6));
        }
    }
}
