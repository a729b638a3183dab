using System.Collections.Generic;
using System.Linq;
using IntelligentPlanning.Models.V6YL;
using IntelligentPlanning.Utility;
using Xunit;
using static IntelligentPlanning.ConfigurationStatus;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IntelligentPlanning.Tests
{
    public class OfflineTests
    {
        /// <summary>
        /// Replaces the whole configuration on each call, so nothing from an earlier test's lottery
        /// survives. Name and interval default to 哈希一分彩 at 1 minute, and the draw-history rows
        /// override them.
        /// </summary>
        internal static V6YL Use(LotteryGroup group, string name = "哈希一分彩", double interval = 1)
        {
            GlobalState.Configuration = new ConfigurationStatus { Lottery = { Name = name, Group = group, OpenInterval = interval } };
            return new V6YL { Line = "http://platform" };
        }

        // 与 BetsMain 相同：先 GetPTNumberList 再计注数
        private static int Count(LotteryGroup group, string play, string numbers, params int[] rxwz)
        {
            // Use is called only for the configuration it sets, and the V6YL it returns is
            // discarded. When no positions are given, params makes rxwz an empty array, so an
            // empty list is passed rather than null.
            Use(group);
            return CommonHelper.GetBetsCodeCount(new SCPlan().GetPTNumberList(numbers), play, rxwz.ToList());
        }

        [Fact]
        public void EncryptedRequestsRoundTripAndBadTokenFallsBackToPlain()
        {
            // IsEncrypt is a static switch, so the finally block must restore it; otherwise every
            // later test would see encrypted traffic.
            V6Helper.IsEncrypt = true;
            try
            {
                var wrapped = V6Helper.EncodeData(new V6RefreshToken { refresh_token = "abc" }.ToJson());
                // The literal "abc" must not appear in the wrapped text, yet DecodeResult must
                // still recover it.
                Assert.DoesNotContain("abc", wrapped);
                Assert.Equal("abc", V6Helper.DecodeResult<V6RefreshToken>(wrapped).refresh_token);

                var token = Newtonsoft.Json.JsonConvert.DeserializeObject<V6EncodeResult>(wrapped).x_data;   // 签名不符时按明文解析
                // Swaps the character at index 30 (A becomes B, anything else becomes A), so the
                // token always differs by exactly one character and no longer verifies. The token
                // must be at least 31 characters long.
                var tampered = token.Substring(0, 30) + (token[30] == 'A' ? 'B' : 'A') + token.Substring(31);
                // The JSON carries both the tampered x_data and a plain refresh_token, so the
                // assertion passes only if DecodeResult gives up on x_data and reads the plain
                // field.
                Assert.Equal("plain", V6Helper.DecodeResult<V6RefreshToken>($"{{\"x_data\":\"{tampered}\",\"refresh_token\":\"plain\"}}").refresh_token);
            }
            finally
            {
                V6Helper.IsEncrypt = false;
            }
        }

        [Theory]
        [InlineData("SSC", "前三直选单式", "123,456,789", null)]
        [InlineData("SSC", "任二直选单式", "12,34", new[] { 0, 3 })]
        [InlineData("11X5", "任选单式二中二", "0102,0305", null)]
        [InlineData("PK10", "猜前三单式", "010203,100908", null)]
        public void BetContentEncoderRoundTrips(string group, string play, string content, int[] rxwz)
        {
            // The count is the number of comma-separated entries; for example, "123,456,789" gives
            // 3. TryEncode is given this count and refuses the content when it does not match.
            var count = content.Split(',').Length;
            string reason;
            var enc = V6BetContentEncoder.TryEncode(group, play, content, rxwz, count, out reason);
            // Success means an empty reason and a result whose n equals the count. Decode must
            // give back exactly the input text, including order and separators.
            Assert.Equal("", reason);
            Assert.Equal(count, enc.n);
            Assert.Equal(content, V6BetContentEncoder.Decode(enc));
        }

        [Fact]
        public void BetContentEncoderRefusesWhatBreaksItsRules()
        {
            string reason;
            // Each call below breaks one rule and expects null plus a reason. 龙虎万千 has no spec,
            // "123,123" repeats an entry, and "123,456" is two entries claimed as three. 任三 with
            // an empty position list has no positions, and "0101" repeats a number inside one 11X5
            // entry.
            Assert.Null(V6BetContentEncoder.FindSpec("SSC", "龙虎万千"));
            Assert.Null(V6BetContentEncoder.TryEncode("SSC", "龙虎万千", "龙", null, 1, out reason));
            Assert.Equal("玩法不在压缩支援表", reason);
            Assert.Null(V6BetContentEncoder.TryEncode("SSC", "前三直选单式", "123,123", null, 2, out reason));
            Assert.Contains("重复", reason);
            Assert.Null(V6BetContentEncoder.TryEncode("SSC", "前三直选单式", "123,456", null, 3, out reason));
            Assert.Contains("注数不符", reason);
            Assert.Null(V6BetContentEncoder.TryEncode("SSC", "任三直选单式", "123", new List<int>(), 1, out reason));
            Assert.Equal("任选玩法缺少位置", reason);
            Assert.Null(V6BetContentEncoder.TryEncode("11X5", "前二直选单式", "0101", null, 1, out reason));
            Assert.Contains("不符玩法规则", reason);
        }

        [Theory]
        [InlineData("哈希极速彩", LotteryType.V6HASHHFC, 0.5, "lottery_log05s")]
        [InlineData("哈希一分彩", LotteryType.CHASH1FC, 1, "lottery_logs")]
        [InlineData("波场三分彩", LotteryType.V6TRX3FC, 3, "lottery_log303s")]
        [InlineData("以太坊极速彩", LotteryType.V6HASHFFC, 1, "eth_block_logs")]
        [InlineData("币安5分彩", LotteryType.V6HASH5FC, 5, "bsc_lottery_log5s")]
        [InlineData("台湾PK10", LotteryType.V6HASHFFC, 5, "tw_lottery_logs")]
        [InlineData("波场5分彩", (LotteryType)99, 5, "lottery_log503s")]
        [InlineData("以太坊3分彩", (LotteryType)99, 3, "eth_lottery_log3s")]
        public void DrawHistoryAddressFollowsLotteryTypeAndName(string name, LotteryType type, double interval, string api)
        {
            // The expected address is Line, then "/api/", the endpoint and "?limit=30&page=1". The
            // rows give different endpoints for the same type under different names and intervals;
            // for example, (LotteryType)99 with 波场5分彩 at 5 minutes gives lottery_log503s.
            Assert.Equal($"http://platform/api/{api}?limit=30&page=1", Use(LotteryGroup.GPSSC, name, interval).GetIndexCode(type));
        }

        [Fact]
        public void PlatformProfileLooksUpCodesAndFlags()
        {
            // A known code gives its family (VSYL belongs to V6YL). An unknown code is kept as the
            // profile's code but has an empty family, and null gives an empty code instead of
            // throwing.
            Assert.Equal("V6YL", PlatformProfile.Get("VSYL").Family);
            var unknown = PlatformProfile.Get("NOPE");
            Assert.Equal("", unknown.Family);
            Assert.Equal("NOPE", unknown.Code);
            Assert.Equal("", PlatformProfile.Get(null).Code);
            Assert.True(PlatformProfile.Get("CYYL").IsSortNum && PlatformProfile.Get("CYYL").NeedGoogleAuth);
            Assert.True(PlatformProfile.Get("TMYL").HeZhiUsesCodeCount);
            Assert.False(PlatformProfile.Get("V8YL").HeZhiPerSumOdds);
            Assert.True(PlatformProfile.Get("NDYL").LockUnitToYuan && PlatformProfile.Get("NDYL").FastOpenInterval && PlatformProfile.Get("NDYL").KrPerYuanScale);
            Assert.True(PlatformProfile.Get("TDYL").ChessMixPrizeUnitMinus1);
            AppInfo.Biaoshi = "LTYL";
            // Current follows AppInfo.Biaoshi, so after setting it to LTYL the current family must
            // be DZYL.
            Assert.Equal("DZYL", PlatformProfile.Current.Family);
            // Enumerate must list exactly 21 distinct codes, so adding or removing a profile
            // changes this number.
            Assert.Equal(21, PlatformProfile.Enumerate().Select(p => p.Code).Distinct().Count());
        }

        [Fact]
        public void SscBetCounts()
        {
            // The expected counts follow from combinations. "12,3,456" is 2×1×3 = 6 direct bets,
            // 组三 over 4 digits is C(4,2)×2 = 12, 组六 over 4 digits is C(4,3) = 4, and 前二组选 over 3
            // digits is C(3,2) = 3.
            Assert.Equal(6, Count(LotteryGroup.GPSSC, "前三直选复式", "12,3,456"));
            Assert.Equal(3, Count(LotteryGroup.GPSSC, "后三直选单式", "123,456,789"));
            Assert.Equal(12, Count(LotteryGroup.GPSSC, "前三组三复式", "1234"));
            Assert.Equal(4, Count(LotteryGroup.GPSSC, "中三组六复式", "1234"));
            Assert.Equal(3, Count(LotteryGroup.GPSSC, "前二组选复式", "123"));
            Assert.Equal(54, Count(LotteryGroup.GPSSC, "后三组选包胆", "1"));
            Assert.Equal(18, Count(LotteryGroup.GPSSC, "前二组选包胆", "12"));
            // 不定位五星三码 over 5 digits is C(5,3) = 10, 组选24 over 5 digits is C(5,4) = 5, 组选6 over
            // "123" is C(3,2) = 3, and 组选120 over 6 digits is C(6,5) = 6.
            Assert.Equal(10, Count(LotteryGroup.GPSSC, "不定位五星三码", "12345"));
            Assert.Equal(5, Count(LotteryGroup.GPSSC, "后四组选24", "12345"));
            Assert.Equal(3, Count(LotteryGroup.GPSSC, "后四组选6", "123"));
            Assert.Equal(6, Count(LotteryGroup.GPSSC, "五星组选120", "123456"));
            // In 组选12 "12,123", the pair digit comes from the first list and two other singles
            // from the second. Pair 1 leaves {2,3} and pair 2 leaves {1,3}, one choice each, so 2.
            // 组选4 takes one single other than the triple digit, 2 ways each, so 4. 组选60 "1,2345"
            // is C(4,3) = 4.
            Assert.Equal(2, Count(LotteryGroup.GPSSC, "后四组选12", "12,123"));
            Assert.Equal(4, Count(LotteryGroup.GPSSC, "后四组选4", "12,123"));
            Assert.Equal(4, Count(LotteryGroup.GPSSC, "五星组选60", "1,2345"));
            Assert.Equal(2, Count(LotteryGroup.GPSSC, "龙虎万千", "龙,虎"));
            Assert.Equal(3, Count(LotteryGroup.GPSSC, "定位胆万位", "1,2,3"));
            Assert.Equal(3, Count(LotteryGroup.GPSSC, "趣味一帆风顺", "135"));
        }

        [Fact]
        public void SscAnyPositionBetCounts()
        {
            // In "1,2,,34," the filled positions are 0, 1 and 3, holding 1, 1 and 2 digits. The
            // pairs (0,1), (0,3) and (1,3) give 1 + 2 + 2 = 5.
            Assert.Equal(5, Count(LotteryGroup.GPSSC, "任二直选复式", "1,2,,34,"));
            // The trailing ints are positions. Four positions give C(4,3) = 4 position sets, times
            // 2 entries, so 8. In the same way, 组三 "12" has 2 bets per set over 4 sets, also 8,
            // and 任四组选24 "12345" over 5 positions is C(5,4) × C(5,4) = 25.
            Assert.Equal(8, Count(LotteryGroup.GPSSC, "任三直选单式", "123,456", 0, 1, 2, 3));
            // Sum 1 over two positions can only be 01 or 10, so 2.
            Assert.Equal(2, Count(LotteryGroup.GPSSC, "任二直选和值", "1", 0, 1));
            Assert.Equal(2, Count(LotteryGroup.GPSSC, "任三组选和值", "3", 0, 1, 2));
            Assert.Equal(8, Count(LotteryGroup.GPSSC, "任三组三复式", "12", 0, 1, 2, 3));
            Assert.Equal(25, Count(LotteryGroup.GPSSC, "任四组选24", "12345", 0, 1, 2, 3, 4));
        }

        [Fact]
        public void OtherLotteryBetCounts()
        {
            // In 11X5 and PK10 plays, a space separates numbers within one position and a comma
            // separates positions, so "01 02,03,,," holds 3 numbers.
            Assert.Equal(3, Count(LotteryGroup.GP11X5, "定位胆第一位", "01 02,03,,,"));
            Assert.Equal(4, Count(LotteryGroup.GP11X5, "任选复式三中三", "01 02 03 04"));
            Assert.Equal(2, Count(LotteryGroup.GP11X5, "前三直选单式", "010203,040506"));
            // In 猜前三复式 "01 02,02,03", third place must be 03 and second 02, and first cannot
            // repeat 02. That leaves only 01, so 1 bet.
            Assert.Equal(1, Count(LotteryGroup.GPPK10, "猜前三复式", "01 02,02,03"));
            Assert.Equal(2, Count(LotteryGroup.GPPK10, "猜前二单式", "0102,0304"));
            Assert.Equal(3, Count(LotteryGroup.GPPK10, "定位胆第一名", "01 02,03"));
            // For 快三, 三不同号 over 4 digits is C(4,3) = 4 and 二不同号 over 3 digits is C(3,2) = 3.
            // 二同号单选复式 "1,23" pairs 11 with 2 or 3, so 2.
            Assert.Equal(4, Count(LotteryGroup.GP3D, "三不同号标准", "1234"));
            Assert.Equal(3, Count(LotteryGroup.GP3D, "二不同号标准", "123"));
            Assert.Equal(2, Count(LotteryGroup.GP3D, "单号复选单号复选", "12"));
            Assert.Equal(2, Count(LotteryGroup.GP3D, "二同号单选复式", "1,23"));
            Assert.Equal(3, Count(LotteryGroup.GP3D, "和值和值", "3,4,5"));
        }

        [Theory]
        [InlineData(LotteryGroup.GPSSC, "前三直选单式", "123,456", "123,456")]
        [InlineData(LotteryGroup.GPSSC, "前三直选复式", "12,3,45", "12,3,45")]
        [InlineData(LotteryGroup.GPSSC, "定位胆千位", "1,2", ",12,,,")]
        [InlineData(LotteryGroup.GP11X5, "任选复式二中二", "01 02,03", "0102,03")]
        [InlineData(LotteryGroup.GP11X5, "任选单式二中二", "0102,0304", "0102,0304")]
        [InlineData(LotteryGroup.GPPK10, "定位胆第一名", "01 02,,03", "0102,,03")]
        [InlineData(LotteryGroup.GP3D, "和值和值", "3,4", "3,4")]
        public void NumberListsByLotteryGroup(LotteryGroup group, string play, string numbers, string sent)
        {
            // The expected text is what gets sent to the platform. 11X5 and PK10 drop the spaces
            // inside a position ("01 02,03" becomes "0102,03"). 定位胆千位 places its digits in the
            // second of five comma slots (",12,,,").
            Assert.Equal(sent, Use(group).GetNumberList1(new SCPlan().GetPTNumberList(numbers), play));
        }

        [Theory]
        [InlineData(LotteryGroup.GPSSC, "前三直选复式", "1")]
        [InlineData(LotteryGroup.GPSSC, "定位胆万位", "13")]
        [InlineData(LotteryGroup.GPSSC, "五星和值大小单双", "")]
        [InlineData(LotteryGroup.GP11X5, "前三直选单式", "167")]
        [InlineData(LotteryGroup.GPPK10, "猜前五复式", "199")]
        [InlineData(LotteryGroup.GPPK10, "定位胆第十名", "201")]
        [InlineData(LotteryGroup.GP3D, "单号复选单号复选", "232")]
        public void PlayIdsByLotteryGroup(LotteryGroup group, string play, string id)
        {
            // The ids match the platform's rule table; for example, 11X5 前三直选单式 is 167 and 定位胆第十名
            // shares 201 with the other PK10 places. A play the table lacks, 五星和值大小单双, gives an
            // empty string.
            Assert.Equal(id, Use(group).GetPlayMethodID(LotteryType.V6HASHFFC, play));
        }
    }
}
