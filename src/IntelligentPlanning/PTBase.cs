using System.Collections.Concurrent;
using System.Collections.Generic;

namespace IntelligentPlanning
{
    // 平台基类：各平台适配器继承
    public abstract class PTBase
    {
        public string Line;   // 平台线路，由启动时设置
        public bool PTLoginStatus;
        public string Prize;   // 平台最近给出的奖金
        public string Expect;   // 当前期号
        public ConcurrentDictionary<string, string> PrizeStorage = new ConcurrentDictionary<string, string>();

        public string GetLine()
        {
            return Line;
        }

        // 线路首页，作来源页
        public string GetIndexLine()
        {
            return $"{GetLine()}/";
        }

        // 单注金额：元/角/分/厘
        public decimal GetUnitMoney(int unitType)
        {
            return 2m / new[] { 1m, 10m, 100m, 1000m }[unitType];
        }

        // 掉线重登
        public void AgainLoginMain(ConfigurationStatus.LotteryType pType, string reason)
        {
            WebLog.WebLogAgent.Warn($"[重新登录] {pType} {reason}");
            var hint = "";
            PTLoginStatus = WebLoginMain(GlobalState.Account.PTID, GlobalState.Account.PTPW, ref hint);
            if (!PTLoginStatus) WebLog.WebLogAgent.Warn("[重新登录] 失败: " + hint);
        }

        public virtual string GetPrize(ConfigurationStatus.LotteryType pType, string playName)
        {
            return Prize;
        }

        public abstract string GetLoginLine();
        public abstract string GetAccountsMemLine(ConfigurationStatus.LotteryType pType);
        public abstract string GetBetsLine(ConfigurationStatus.LotteryType pType);
        public abstract string GetIndexCode(ConfigurationStatus.LotteryType pType);
        public abstract Dictionary<string, string> GetBalanceTypeDic();
        public abstract bool WebLoginMain(string pID, string pW, ref string pHint);
        public abstract void DoRefreshToken();
        public abstract void GetAccountsMem(ConfigurationStatus.LotteryType pType, ConfigurationStatus.SCAccountData pInfo);
        public abstract string GetRXWZString(List<int> pRXWZ);
        public abstract string vmethod_3(string pResponseText);
        public abstract bool CheckReturn(string pResponseText, bool pIsChange);
        public abstract bool BetsMain(ConfigurationStatus.SCPlan plan, ref string pHint);
        public abstract bool BetsMain(List<ConfigurationStatus.SCPlan> planList, ref string pHint);
        public abstract string GetNumberList1(List<string> pNumberList, string playName, List<int> pRXWZ = null);
        public abstract string GetPlayMethodID(ConfigurationStatus.LotteryType pType, string playName);
        public abstract string GetBetsLotteryID(ConfigurationStatus.LotteryType pType);
        public abstract string GetBetRecordLine(ConfigurationStatus.LotteryType pType);
    }
}
