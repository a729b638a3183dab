namespace IntelligentPlanning
{
    // 全局运行状态
    public static class Class11
    {
        public static ConfigurationStatus configurationStatus_0 = new ConfigurationStatus();
        public static PTBase ptbase_0;
        public static ConfigurationStatus.SCAccountData scaccountData_0 = new ConfigurationStatus.SCAccountData();
        public static int int_7 = 10000;   // 投注请求超时（毫秒）
    }
}
