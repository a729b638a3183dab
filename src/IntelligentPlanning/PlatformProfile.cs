/*
 * Maps a platform code to a fixed set of feature flags. A static table is indexed by code once,
 * when the class is first used. Get, and Current through it, look a code up in that index. An
 * unknown or null code gets a fresh profile with every stored flag false. The derived properties
 * compute further flags from Family or Code on each read.
 */
using System.Collections.Generic;

namespace IntelligentPlanning
{
    // 各平台的分支特性档案：按平台标识查询。
    public sealed class PlatformProfile
    {
        public string Code;
        public string Family;      // FBAO / DDYL / V6YL / DZYL / FDYL
        public bool LockUnitToYuan;        // 强制“元”
        public bool NeedGoogleAuth;        // 需要 Google 身份码验证
        public bool FastOpenInterval;

        /// <summary>
        /// True only for profiles whose Family is exactly "DDYL"; fallback profiles have an empty
        /// Family, so they get false.
        /// </summary>
        public bool IsSortNum { get { return Family == "DDYL"; } }
        public bool HeZhiUsesCodeCount
        {
            // TMYL, TMYL3 and LLYL are not in the table, so they only match through fallback
            // profiles. For example, Get("TMYL") returns a fallback with Family "" yet this
            // property is true.
            get { return Family == "FDYL" || Family == "DDYL" || Code == "TMYL" || Code == "TMYL3" || Code == "LLYL" || Code == "HSYL" || Code == "RFYL" || Code == "YDYL" || Code == "TDYL" || Code == "NDYL" || Code == "DSYL"; }
        }
        public bool HeZhiPerSumOdds
        {
            // Each code or family accepted here is also accepted by HeZhiUsesCodeCount, so true
            // here implies true there.
            get { return Family == "DDYL" || Family == "FDYL" || Code == "HSYL" || Code == "RFYL" || Code == "YDYL" || Code == "TDYL" || Code == "NDYL" || Code == "DSYL"; }
        }
        public bool ChessMixPrizeUnitMinus1
        {
            // Uses the same six codes as KrPerYuanScale. In the table, these are exactly the
            // profiles with LockUnitToYuan set.
            get { return Code == "TDYL" || Code == "YDYL" || Code == "NDYL" || Code == "HSYL" || Code == "RFYL" || Code == "DSYL"; }
        }
        public bool KrPerYuanScale
        {
            get { return Code == "HSYL" || Code == "RFYL" || Code == "YDYL" || Code == "NDYL" || Code == "TDYL" || Code == "DSYL"; }
        }

        static PlatformProfile P(string code, string fam, bool lockYuan, bool google, bool fast)
        {
            return new PlatformProfile { Code = code, Family = fam, LockUnitToYuan = lockYuan, NeedGoogleAuth = google, FastOpenInterval = fast };
        }

        // 档案表
        static readonly PlatformProfile[] All = new PlatformProfile[]
        {
            P("SHYL", "FBAO", false, false, false),
            P("MTYL", "FBAO", false, false, false),
            P("YSYL", "FBAO", false, false, false),
            P("JDYL", "FBAO", false, false, false),
            P("JYYL", "FBAO", false, false, false),
            P("NDYL", "FBAO", true, false, true),
            P("HSYL", "FBAO", true, false, false),
            P("YDYL", "FBAO", true, false, true),
            P("RFYL", "FBAO", true, false, false),
            P("TDYL", "FBAO", true, false, true),
            P("DSYL", "FBAO", true, false, true),
            P("CYYL", "DDYL", false, true, false),
            P("CJYL", "DDYL", false, true, false),
            P("OLYL", "DDYL", false, true, false),
            P("LSZX", "DDYL", false, true, false),
            P("XYYL", "DDYL", false, true, true),
            P("UDYL", "DDYL", false, false, false),
            P("V8YL", "V6YL", false, false, false),
            P("VSYL", "V6YL", false, false, false),
            P("LTYL", "DZYL", false, false, true),
            P("XOYL", "FDYL", false, true, false),
        };

        /// <summary>
        /// This must stay below All: static fields initialize in textual order, and BuildIndex
        /// would otherwise read a null array.
        /// </summary>
        static readonly Dictionary<string, PlatformProfile> ByCode = BuildIndex();

        static Dictionary<string, PlatformProfile> BuildIndex()
        {
            var d = new Dictionary<string, PlatformProfile>();
            // Lookups are case-sensitive, and a repeated code would keep its last entry.
            foreach (var p in All) d[p.Code] = p;
            return d;
        }

        public static PlatformProfile Get(string biaoshi)
        {
            PlatformProfile p;
            if (biaoshi != null && ByCode.TryGetValue(biaoshi, out p)) return p;
            return new PlatformProfile { Code = biaoshi ?? "", Family = "", LockUnitToYuan = false, NeedGoogleAuth = false, FastOpenInterval = false };
        }

        /// <summary>
        /// Looks the code up again on every read. For an unknown code, each read builds a new
        /// fallback object.
        /// </summary>
        public static PlatformProfile Current { get { return Get(AppInfo.Biaoshi); } }

        // 枚举所有档案
        public static IEnumerable<PlatformProfile> Enumerate() { return All; }
    }
}
