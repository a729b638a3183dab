using System;
using System.Collections.Generic;
using System.Linq;
using IntelligentPlanning.Utility;

namespace IntelligentPlanning
{
    // 命令行启动：参数 key=value，依次验证码检测、登录、余额、奖金、投注
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var arg = args.Select(t => t.Split(new[] { '=' }, 2)).Where(t => t.Length == 2).ToDictionary(t => t[0], t => t[1]);
            Func<string, string, string> get = (key, def) => arg.TryGetValue(key, out var value) ? value : def;

            AppInfo.Biaoshi = get("platform", "");
            if (PlatformProfile.Current.Family != "V6YL")
            {
                Console.WriteLine($"不支持的平台: {AppInfo.Biaoshi}（仅支持 V6YL 系列）");
                return 1;
            }
            var type = (ConfigurationStatus.LotteryType)Enum.Parse(typeof(ConfigurationStatus.LotteryType), get("type", "V6HASHFFC"));
            GlobalState.Configuration = new ConfigurationStatus
            {
                Lottery =
                {
                    Name = get("lottery", ""),
                    Type = type,
                    Group = (ConfigurationStatus.LotteryGroup)Enum.Parse(typeof(ConfigurationStatus.LotteryGroup), get("group", "GPSSC")),
                    OpenInterval = double.Parse(get("interval", "1"))
                }
            };
            AppStatus.BalanceType = get("currency", "0");
            var account = new ConfigurationStatus.SCAccountData { PTID = get("user", ""), PTPW = get("password", "") };
            GlobalState.Account = account;
            var platform = new V6YL { Line = get("line", "").TrimEnd('/'), Expect = get("expect", "") };
            GlobalState.Platform = platform;

            try
            {
                var captcha = V6Helper.GetCaptchaConfig();
                if (captcha != null) AppStatus.V8CaptchaReturn = CaptchaStandIn.Solve(captcha);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"无法连接平台 {platform.GetLine()}: {ex.Message}");
                return 1;
            }

            var hint = "";
            platform.PTLoginStatus = platform.WebLoginMain(account.PTID, account.PTPW, ref hint);
            if (!platform.PTLoginStatus)
            {
                Console.WriteLine($"登录失败: {hint}");
                return 1;
            }
            Console.WriteLine("登录成功");
            var currency = platform.GetBalanceTypeDic()[AppStatus.BalanceType];
            platform.GetAccountsMem(type, account);
            Console.WriteLine($"余额: {account.BankBalance} {currency}");
            var play = get("play", "");
            if (play == "") return 0;

            Console.WriteLine($"奖金: {platform.GetPrize(type, play)}");
            var plan = new ConfigurationStatus.SCPlan
            {
                FNName = "命令行方案",
                Type = type,
                Play = play,
                RXWZ = get("rxwz", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList(),
                UnitType = int.Parse(get("unit", "0")),
                BeginExpect = platform.Expect,
                EndExpect = platform.Expect
            };
            plan.NumberDic[platform.Expect] = new Dictionary<string, string> { { "1", get("numbers", "") } };
            plan.TimesDic["1"] = double.Parse(get("times", "1"));
            platform.DoRefreshToken();
            var ok = platform.BetsMain(plan, ref hint);
            Console.WriteLine(hint);
            Console.WriteLine($"期号: {plan.BeginExpect}");
            platform.GetAccountsMem(type, account);
            Console.WriteLine($"余额: {account.BankBalance} {currency}");
            return ok ? 0 : 1;
        }
    }
}
