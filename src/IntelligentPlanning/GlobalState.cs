namespace IntelligentPlanning
{
    // 全局运行状态
    public static class GlobalState
    {
        public static ConfigurationStatus Configuration = new ConfigurationStatus();
        public static PTBase Platform;
        public static ConfigurationStatus.SCAccountData Account = new ConfigurationStatus.SCAccountData();
        public static int BetTimeout = 10000;   // 投注请求超时（毫秒）
    }
}
