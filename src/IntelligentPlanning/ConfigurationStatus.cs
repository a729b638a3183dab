using System.Collections.Generic;
using System.Linq;

namespace IntelligentPlanning
{
    public class ConfigurationStatus
    {
        public LotteryData Lottery = new LotteryData();

        public enum LotteryType
        {
            V6HASHHFC,
            V6HASHFFC,
            V6HASH3FC,
            V6HASH5FC,
            CHASH1FC,
            CHASH3FC,
            CHASH5FC,
            V6TRXHFC,
            V6TRXFFC,
            V6TRX3FC,
            V6TRX5FC
        }

        public enum LotteryGroup
        {
            GPSSC,
            GP11X5,
            GPPK10,
            GP3D
        }

        // 当前彩种
        public class LotteryData
        {
            public string Name = "";
            public LotteryType Type;
            public LotteryGroup Group;
            public double OpenInterval = 1;   // 开奖间隔（分钟）
        }

        public class SCAccountData
        {
            public string PTID;
            public string PTPW;
            public double BankBalance;
            public AccountConfiguration Configuration = new AccountConfiguration();

            public class AccountConfiguration
            {
                public Dictionary<string, string> LotteryPlatformMapping = new Dictionary<string, string>();   // 彩种 → 平台游戏 ID
            }
        }

        public class SCPlan
        {
            public string FNName;
            public LotteryType Type;
            public string Play;
            public List<int> RXWZ = new List<int>();   // 任选位置：0 万 … 4 个
            public int UnitType;   // 0 元, 1 角, 2 分, 3 厘
            public bool IsMNBets;   // 模拟投注，不送出
            public string BeginExpect;
            public string EndExpect;
            public Dictionary<string, Dictionary<string, string>> NumberDic = new Dictionary<string, Dictionary<string, string>>();   // 期号 → (号码组 → 号码)
            public Dictionary<string, double> TimesDic = new Dictionary<string, double>();   // 号码组 → 倍数

            // 该组没有号码可投
            public bool IsNumberEmpty(string pGroup, bool pIsBets)
            {
                return NumberDic.Values.All(t => !t.TryGetValue(pGroup, out var numbers) || numbers.Replace(",", "").Trim() == "");
            }

            // 按逗号拆分，保留空项（按位玩法需要）
            public List<string> GetPTNumberList(string text)
            {
                return text.Split(',').ToList();
            }

            public double AutoTimes(string pGroup, bool pIsBets)
            {
                return TimesDic.TryGetValue(pGroup, out var times) ? times : 1;
            }
        }
    }
}
