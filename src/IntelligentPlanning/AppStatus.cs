namespace IntelligentPlanning
{
    public static class AppInfo
    {
        public static string Biaoshi;   // 平台标识（PlatformProfile 的键）
    }

    public static class AppConfig
    {
        public static PTBase Platform => GlobalState.Platform;
    }

    public static class AppStatus
    {
        public static V8.V8CaptchaReturn V8CaptchaReturn;   // 下次登录用的验证码结果
        public static string BalanceType = "0";   // 0 USDT, 1 TRX, 3 CNY
        public static string WarnMessage;

        // 执行日志（RunLog 目录）
        public static void RunLogRaw(string category, string msg)
        {
            WebLog.WebLogAgent.Write(System.IO.Path.Combine("RunLog", $"{System.DateTime.Now:yyyyMMdd}.txt"), $"[{category}] {msg}");
        }
    }
}

namespace IntelligentPlanning.V8
{
    public class V8CaptchaReturn
    {
        public string provider;
        public string ticket;
        public string randstr;
        public string captcha_verify_param;
    }
}
