using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace IntelligentPlanning
{
    public static class CommonHelper
    {
        // 模态输入框，返回输入的文字（取消时为 ""）
        public static string InputBox(string pPrompt, string pTitle, string pDefault, bool pPassword, string pOKText, bool pTopMost)
        {
            using (var form = new Form { Text = pTitle, Width = 320, Height = 150, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen, TopMost = pTopMost })
            {
                var label = new Label { Text = pPrompt, Left = 10, Top = 10, Width = 290 };
                var box = new TextBox { Text = pDefault, Left = 10, Top = 35, Width = 290, UseSystemPasswordChar = pPassword };
                var ok = new Button { Text = pOKText == "" ? "确定" : pOKText, Left = 225, Top = 70, DialogResult = DialogResult.OK };
                form.Controls.AddRange(new Control[] { label, box, ok });
                form.AcceptButton = ok;
                return form.ShowDialog() == DialogResult.OK ? box.Text : "";
            }
        }

        public static string Join(List<string> pList, string pSeparator)
        {
            return string.Join(pSeparator, pList.ToArray());
        }

        // 逐注输入的玩法（单式、混合组选）
        public static bool IsSingleBetPlay(string pPlay)
        {
            return pPlay.Contains("单式") || pPlay.Contains("混合组选");
        }

        // 按位或从号码集合选号的玩法（复式、定位胆）
        public static bool IsCompoundPlay(string pPlay)
        {
            return pPlay.Contains("复式") || pPlay.Contains("定位胆");
        }

        // 号码中的注数
        public static int GetBetsCodeCount(List<string> pList, string pPlay, List<int> pRXWZ)
        {
            var group = GlobalState.Configuration.Lottery.Group;
            // 每项的号码：时时彩、快三为单个数字，11选5、PK10 以空格分隔的两位数
            var nums = pList.Select(t => group == ConfigurationStatus.LotteryGroup.GPSSC || group == ConfigurationStatus.LotteryGroup.GP3D
                ? t.Where(char.IsDigit).Select(c => c.ToString()).ToList()
                : t.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList()).ToList();
            var n = nums.SelectMany(t => t).Distinct().Count();
            if (pPlay.Contains("定位胆")) return nums.Sum(t => t.Count);
            switch (group)
            {
                case ConfigurationStatus.LotteryGroup.GP11X5:
                    return pPlay.Contains("复式") ? Comb(n, "一二三四五".IndexOf(pPlay[pPlay.IndexOf('中') - 1]) + 1) : pList.Count;
                case ConfigurationStatus.LotteryGroup.GPPK10:
                    return pPlay.Contains("复式") ? DistinctTuples(nums, 0, new List<string>()) : pList.Count;
                case ConfigurationStatus.LotteryGroup.GP3D:
                    if (pPlay.Contains("三不同号")) return Comb(n, 3);
                    if (pPlay.Contains("二不同号")) return Comb(n, 2);
                    if (pPlay.Contains("单号复选")) return n;
                    if (pPlay.Contains("二同号单选")) return Pairs(nums, 1);
                    return pList.Count;
            }
            if (!pPlay.StartsWith("任")) return SscCount(pPlay, pList, nums, n, pPlay.Contains("三") ? 3 : 2);
            // 任选：k 位，乘以所选位置中取 k 位的组合数
            var k = "二三四".IndexOf(pPlay[1]) + 2;
            if (pPlay.Contains("直选复式"))
            {
                return Enumerable.Range(0, 32).Where(m => Enumerable.Range(0, 5).Count(p => (m >> p & 1) == 1) == k)
                    .Sum(m => Enumerable.Range(0, 5).Where(p => (m >> p & 1) == 1).Aggregate(1, (s, p) => s * (p < nums.Count ? nums[p].Count : 0)));
            }
            if (pPlay.Contains("和值"))
            {
                return pList.Where(t => t != "").Sum(t => SumCount(k, int.Parse(t), pPlay.Contains("组选"))) * Comb(pRXWZ.Count, k);
            }
            return SscCount(pPlay, pList, nums, n, k) * Comb(pRXWZ.Count, k);
        }

        // 时时彩（任选以外及任选的基本注数）
        private static int SscCount(string pPlay, List<string> pList, List<List<string>> nums, int n, int k)
        {
            if (pPlay.Contains("直选复式")) return nums.Aggregate(1, (s, t) => s * t.Count);
            if (pPlay.Contains("组三复式")) return n * (n - 1);
            if (pPlay.Contains("组六复式")) return Comb(n, 3);
            if (pPlay.Contains("组选复式")) return Comb(n, 2);
            if (pPlay.Contains("组选包胆")) return n * (k == 3 ? 54 : 9);
            if (pPlay.StartsWith("不定位")) return Comb(n, "一二三".IndexOf(pPlay[pPlay.Length - 2]) + 1);
            if (pPlay.Contains("组选120")) return Comb(n, 5);
            if (pPlay.Contains("组选60")) return Pairs(nums, 3);
            if (pPlay.Contains("组选24")) return Comb(n, 4);
            if (pPlay.Contains("组选12")) return Pairs(nums, 2);
            if (pPlay.Contains("组选6")) return Comb(n, 2);
            if (pPlay.Contains("组选4")) return Pairs(nums, 1);
            if (pPlay.StartsWith("趣味")) return n;
            return pList.Count;   // 单式、混合组选、龙虎：每项一注
        }

        // 二重号 A × 单号 B：Σ C(|B - a|, m)
        private static int Pairs(List<List<string>> nums, int m)
        {
            return nums.Count < 2 ? 0 : nums[0].Distinct().Sum(a => Comb(nums[1].Distinct().Count(b => b != a), m));
        }

        // 各位号码互不相同的组合数
        private static int DistinctTuples(List<List<string>> nums, int pos, List<string> used)
        {
            if (pos == nums.Count) return 1;
            return nums[pos].Where(t => !used.Contains(t)).Sum(t => DistinctTuples(nums, pos + 1, used.Concat(new[] { t }).ToList()));
        }

        // 和值为 sum 的 k 位号码数；组选只计不全相同的无序号码
        private static int SumCount(int k, int sum, bool zu)
        {
            var count = 0;
            for (var i = 0; i < (int)Math.Pow(10, k); i++)
            {
                var d = i.ToString().PadLeft(k, '0').Select(c => c - '0').ToList();
                if (d.Sum() == sum && (!zu || (d.SequenceEqual(d.OrderBy(t => t)) && d.Distinct().Count() > 1))) count++;
            }
            return count;
        }

        private static int Comb(int n, int k)
        {
            if (k < 0 || k > n) return 0;
            long r = 1;
            for (var i = 1; i <= k; i++) r = r * (n - k + i) / i;
            return (int)r;
        }
    }
}
