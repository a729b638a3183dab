/*
 * Compresses lottery bet lists and wraps platform payloads. V6BetContentEncoder finds a play spec
 * by group and play name, then parses and validates each comma-separated bet. It maps each bet to
 * a unique index inside a space whose size depends on mode P, C or M. The sorted indices are
 * written both as delta varints and as a bitmap, and whichever form is shorter after deflate and
 * base64url is kept; Decode reverses these steps and checks every bet again. V6Helper keeps a
 * static IsEncrypt flag that GetCaptchaConfig sets to true when the auth response carries x_data;
 * EncodeData and DecodeResult read it, so calls made before GetCaptchaConfig see its earlier
 * value.
 */
using Cryptography;
using IntelligentPlanning;
using IntelligentPlanning.Models.V6YL;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace IntelligentPlanning.Utility
{
    /// <summary>
    /// 下注内容压缩编码：逐注校验、转索引去重、deflate + base64url。
    /// 纯算法无副作用；任何不符合规约的输入一律返回 null（回退明文）。
    /// </summary>
    public static class V6BetContentEncoder
    {
        /// <summary>明文短于此值不值得压（开销 &gt; 收益）→ 直接返回 null 走明文</summary>
        public const int PlainThreshold = 500;
        /// <summary>索引空间（理论号码数）硬上限</summary>
        public const long MaxSpace = 2000000;
        /// <summary>解压输出保护上限</summary>
        public const int MaxInflateBytes = 1048576;

        /// <summary>时时彩 5 个号码位从左到右的中文位名（pos 位图 1 位对应这 5 个字）</summary>
        private const string SscPosChars = "万千百十个";

        /// <summary>
        /// 玩法规约表条目。
        /// key = "groupKey|playName"，其余见下方 S() 构造。
        /// </summary>
        public class PlaySpec
        {
            public int k;   // 位数
            public int b;   // 每位进制
            /// <summary>
            /// Number of digit characters per value, so a bet string must be exactly k*w characters
            /// long.
            /// </summary>
            public int w;   // 每个数字位宽
            /// <summary>
            /// ParseBet subtracts o from each parsed number and Decode adds it back. With o 1, the
            /// 11X5 text "01".."11" becomes values 0..10.
            /// </summary>
            public int o;   // 位值偏移 o = -min(位值)
            /// <summary>
            /// When 1, all k values must differ, e.g. PK10 "0102" passes and "0101" fails.
            /// </summary>
            public int cd;  // 无重复（直选）
            /// <summary>
            /// When nonzero, exactly cu distinct values are required: 组三 with cu 2 accepts 112 but
            /// rejects 123 and 111.
            /// </summary>
            public int cu;  // 恰好 cu 个不同值
            /// <summary>
            /// When 1, bets whose values are all equal, such as 555, are rejected.
            /// </summary>
            public int cl;  // 不全相同
            public string mo;   // P 直选 / C 组合无重 / M 可重组合
            /// <summary>
            /// Each '1' marks a taking-part position; only 5-character maps get a name prefix in
            /// Decode.
            /// </summary>
            public string pos;  // 位置图（"1"=参与）；null = 任选型（编码时动态给出）
        }

        /// <summary>
        /// Optional rule flags default to 0, so only the rules a play needs are named at each
        /// entry.
        /// </summary>
        private static PlaySpec S(string mo, int k, int b, int w, int o, string pos, int cd = 0, int cu = 0, int cl = 0)
        {
            return new PlaySpec { mo = mo, k = k, b = b, w = w, o = o, pos = pos, cd = cd, cu = cu, cl = cl };
        }

        /// <summary>
        /// A null pos marks arbitrary-position plays whose map is built from rxwz in TryEncode; the
        /// other entries carry a fixed map.
        /// </summary>
        private static readonly Dictionary<string, PlaySpec> Specs = new Dictionary<string, PlaySpec>
        {
            // ---------------- 时时彩 SSC（20）----------------
            {"SSC|五星直选单式", S("P", 5, 10, 1, 0, "11111")},
            {"SSC|四星直选单式", S("P", 4, 10, 1, 0, "01111")},
            {"SSC|后四直选单式", S("P", 4, 10, 1, 0, "01111")},
            {"SSC|任四直选单式", S("P", 4, 10, 1, 0, null)},
            {"SSC|前三直选单式", S("P", 3, 10, 1, 0, "11100")},
            {"SSC|中三直选单式", S("P", 3, 10, 1, 0, "01110")},
            {"SSC|后三直选单式", S("P", 3, 10, 1, 0, "00111")},
            {"SSC|任三直选单式", S("P", 3, 10, 1, 0, null)},
            {"SSC|前二直选单式", S("P", 2, 10, 1, 0, "11000")},
            {"SSC|后二直选单式", S("P", 2, 10, 1, 0, "00011")},
            {"SSC|任二直选单式", S("P", 2, 10, 1, 0, null)},
            {"SSC|前三混合组选", S("M", 3, 10, 1, 0, "11100", cl: 1)},
            {"SSC|中三混合组选", S("M", 3, 10, 1, 0, "01110", cl: 1)},
            {"SSC|后三混合组选", S("M", 3, 10, 1, 0, "00111", cl: 1)},
            {"SSC|任三混合组选", S("M", 3, 10, 1, 0, null, cl: 1)},
            {"SSC|前二组选单式", S("M", 2, 10, 1, 0, "11000", cl: 1)},
            {"SSC|后二组选单式", S("M", 2, 10, 1, 0, "00011", cl: 1)},
            {"SSC|任二组选单式", S("M", 2, 10, 1, 0, null, cl: 1)},
            {"SSC|任三组六单式", S("C", 3, 10, 1, 0, null)},
            {"SSC|任三组三单式", S("M", 3, 10, 1, 0, null, cu: 2)},

            // ---------------- 11X5（12）----------------
            {"11X5|前三直选单式", S("P", 3, 11, 2, 1, "11100", cd: 1)},
            {"11X5|前三组选单式", S("C", 3, 11, 2, 1, "11100")},
            {"11X5|前二直选单式", S("P", 2, 11, 2, 1, "11000", cd: 1)},
            {"11X5|前二组选单式", S("C", 2, 11, 2, 1, "11000")},
            {"11X5|任选单式一中一", S("C", 1, 11, 2, 1, "00000")},
            {"11X5|任选单式二中二", S("C", 2, 11, 2, 1, "00000")},
            {"11X5|任选单式三中三", S("C", 3, 11, 2, 1, "00000")},
            {"11X5|任选单式四中四", S("C", 4, 11, 2, 1, "00000")},
            {"11X5|任选单式五中五", S("C", 5, 11, 2, 1, "00000")},
            {"11X5|任选单式六中五", S("C", 6, 11, 2, 1, "00000")},
            {"11X5|任选单式七中五", S("C", 7, 11, 2, 1, "00000")},
            {"11X5|任选单式八中五", S("C", 8, 11, 2, 1, "00000")},

            // ---------------- PK10（4）----------------
            {"PK10|猜前二单式", S("P", 2, 10, 2, 1, "1100000000", cd: 1)},
            {"PK10|猜前三单式", S("P", 3, 10, 2, 1, "1110000000", cd: 1)},
            {"PK10|猜前四单式", S("P", 4, 10, 2, 1, "1111000000", cd: 1)},
            {"PK10|猜前五单式", S("P", 5, 10, 2, 1, "1111100000", cd: 1)}
        };

        /// <summary>查玩法规约（key = groupKey + "|" + 玩法名）；未命中返回 null</summary>
        public static PlaySpec FindSpec(string groupKey, string playName)
        {
            PlaySpec spec;
            // The key is group and play name joined by '|', so both must match an entry's text
            // exactly.
            return Specs.TryGetValue(groupKey + "|" + playName, out spec) ? spec : null;
        }

        /// <summary>
        /// 压缩：逐注校验 + 转索引去重 + 算 m（D/B）+ base64url(deflate)。
        /// 任一不符合直接 return null（调用方回退明文）。
        /// </summary>
        /// <param name="groupKey">"SSC"/"PK10"/"11X5"</param>
        /// <param name="playName">当前玩法名</param>
        /// <param name="plainContent">已格式化明文：逗号分注、无分隔符</param>
        /// <param name="rxwz">任选型的位置（0 万~4 个）；定位型传 null（规约表内置）</param>
        /// <param name="expectedCount">明文分注数，必须等于去重条数</param>
        /// <param name="reason">失败原因（成功时为空串）</param>
        public static Models.V6YL.V6BetContentEnc TryEncode(string groupKey, string playName, string plainContent, IList<int> rxwz, int expectedCount, out string reason)
        {
            // Every failure path sets reason and returns null, so the caller can fall back to the
            // plain text.
            reason = "";
            PlaySpec s = FindSpec(groupKey, playName);
            if (s == null)
            {
                reason = "玩法不在压缩支援表";
                return null;
            }
            if (String.IsNullOrEmpty(plainContent)) { reason = "号码为空"; return null; }

            string pos = s.pos;
            if (pos == null)
            {
                // Each rxwz entry sets one character of a five-character map, and repeated entries
                // set the same character. For example {0,2,4} gives "10101", which has three
                // positions and so fits a k of 3 or less.
                if (rxwz == null || rxwz.Count == 0) { reason = "任选玩法缺少位置"; return null; }
                char[] m = { '0', '0', '0', '0', '0' };
                foreach (int w in rxwz)
                {
                    if (w < 0 || w > 4) { reason = "任选位置超出范围"; return null; }
                    m[w] = '1';
                }
                pos = new string(m);
                if (Enumerable.Count(pos, (c) => c == '1') < s.k) { reason = "任选位置数少于号码位数"; return null; }
            }

            // The header carries the spec fields plus the resolved pos; Space, ParseBet, Validate
            // and ToIndex all read the header rather than the spec.
            Models.V6YL.V6BetContentEnc h = NewHeader(s, pos);
            long space = Space(h);
            // Space is the count of all possible bets, e.g. 10^5 = 100000 for a P play with k 5
            // and b 10. Both encodings are sized by this value.
            if (space <= 0 || space > MaxSpace) { reason = "索引空间超出上限"; return null; }

            // 逐注解析 + 校验（全量）
            string[] bets = plainContent.Split(',');
            // The set holds indices, not strings. In C and M modes the values are sorted before
            // ranking, so "12" and "21" in a 组选 play get the same index and count as a duplicate.
            HashSet<long> keep = new HashSet<long>();
            foreach (string bet in bets)
            {
                int[] v = ParseBet(bet, h);
                // A single bad bet rejects the whole content; nothing is skipped.
                if (v == null || !Validate(v, h)) { reason = "号码 " + bet + " 不符玩法规则"; return null; }
                if (!keep.Add(ToIndex(v, h))) { reason = "号码 " + bet + " 重复"; return null; }
            }
            // Compares the number of distinct indices with the count the caller expects.
            if (keep.Count != expectedCount) { reason = "注数不符 (号码 " + keep.Count + " / 注数 " + expectedCount + ")"; return null; }

            // 升序索引序列
            List<long> idx = new List<long>(keep);
            // The delta encoding below needs strictly ascending indices so every delta is at least
            // 1.
            idx.Sort();

            // 位图编码
            byte[] bitmap = new byte[(space + 7) / 8];
            // Index x sets bit x&7 of byte x>>3; for example x = 10 sets bit 2 of byte 1.
            foreach (long x in idx) bitmap[x >> 3] |= (byte)(1 << (int)(x & 7));

            // 差值 varint 编码
            List<byte> varint = new List<byte>();
            // Starting at -1 makes the first delta index+1, so it is never 0, matching the
            // decoder's rule that deltas must be positive.
            long last = -1;
            foreach (long x in idx)
            {
                long delta = x - last;
                last = x;
                while (true)
                {
                    // Seven bits per byte, lowest bits first, with the high bit set when more
                    // bytes follow: delta 300 gives 0xAC then 0x02.
                    byte bt = (byte)(delta & 0x7F);
                    delta >>= 7;
                    if (delta != 0) varint.Add((byte)(bt | 0x80));
                    else { varint.Add(bt); break; }
                }
            }

            // 两编码各 deflate，m = 较短者；n 为真实去重条数。
            string d = Base64UrlEncode(Deflate(varint.ToArray())), b = Base64UrlEncode(Deflate(bitmap));

            // n lets Decode check that the number of bets it recovers is correct.
            h.n = idx.Count;
            // On equal lengths the delta form is chosen.
            if (d.Length <= b.Length) { h.m = "D"; h.d = d; }
            else                      { h.m = "B"; h.d = b; }
            return h;
        }

        /// <summary>
        /// 解压（还原逗号分注串）。withPosPrefix=true 且 pos 为 5 位时，
        /// 在结果前加上参与位的位名（取自「万千百十个」）和 "|"。
        /// </summary>
        public static string Decode(Models.V6YL.V6BetContentEnc h, bool withPosPrefix = false)
        {
            if (h == null) throw new ArgumentNullException("h");
            // Only version 1 is accepted, which NewHeader always writes.
            if (h.v != 1) throw new FormatException("不支持的版本 v=" + h.v);
            long space = Space(h);
            // The space is recomputed from the header, so a header with changed k, b or mo fails
            // here or in the checks that follow.
            if (space <= 0 || space > MaxSpace) throw new FormatException("索引空间超出上限");

            // Inflate throws once output passes MaxInflateBytes.
            byte[] raw = Inflate(Base64UrlDecode(h.d));
            List<long> idx = new List<long>();
            if (h.m == "B")
            {
                // The bitmap must be exactly the byte length the encoder makes for this space.
                if (raw.Length != (space + 7) / 8) throw new FormatException("位图长度不符");
                for (long i = 0; i < space; i++)
                    if (((raw[i >> 3] >> (int)(i & 7)) & 1) != 0) idx.Add(i);
            }
            else if (h.m == "D")
            {
                // acc gathers 7-bit groups for one delta, and prev keeps the running index
                // starting at -1, as in the encoder.
                long prev = -1; long acc = 0; int shift = 0;
                foreach (byte bt in raw)
                {
                    // A shift above 56 would mean more than nine bytes for one delta, which is
                    // more than a 63-bit value needs.
                    if (shift > 56) throw new FormatException("varint 过长");
                    acc |= (long)(bt & 0x7F) << shift; shift += 7;
                    if ((bt & 0x80) == 0)
                    {
                        // A zero delta would repeat an index, so both zero and overflowed values
                        // are rejected.
                        if (acc <= 0) throw new FormatException("差值必须大于 0");
                        prev += acc;
                        if (prev >= space) throw new FormatException("下标超出空间");
                        idx.Add(prev); acc = 0; shift = 0;
                    }
                }
                // A last byte with its continuation bit still set leaves shift nonzero.
                if (shift != 0) throw new FormatException("varint 截断");
            }
            else throw new FormatException("未知压缩模式 m=" + h.m);
            if (idx.Count != h.n) throw new FormatException("注数不符 (解出 " + idx.Count + " / n " + h.n + ")");

            StringBuilder sb = new StringBuilder();
            for (int j = 0; j < idx.Count; j++)
            {
                int[] v = FromIndex(idx[j], h);
                // An index inside the space can still break play rules; for example a PK10 index
                // whose digits repeat fails the cd rule.
                if (!Validate(v, h)) throw new FormatException("解出号码不符玩法规则");
                if (j > 0) sb.Append(',');
                // Adds o back and left-pads to w digits, so an 11X5 value of 0 becomes "01".
                foreach (int x in v) sb.Append((x + h.o).ToString().PadLeft(h.w, '0'));
            }

            string result = sb.ToString();
            // For pos "00111" the result starts with "百十个|". Ten-character PK10 maps get no
            // prefix.
            if (withPosPrefix && !String.IsNullOrEmpty(h.pos) && h.pos.Length == 5)
            {
                StringBuilder ps = new StringBuilder();
                for (int p = 0; p < 5; p++)
                    if (h.pos[p] == '1') ps.Append(SscPosChars[p]);
                result = ps + "|" + result;
            }
            return result;
        }

        // ================= 内部：头组装 / 空间 / 排序号 / 校验 =================

        private static Models.V6YL.V6BetContentEnc NewHeader(PlaySpec s, string pos)
        {
            return new Models.V6YL.V6BetContentEnc { v = 1, k = s.k, b = s.b, w = s.w, o = s.o, mo = s.mo, cd = s.cd, cu = s.cu, cl = s.cl, pos = pos };
        }

        /// <summary>组合数 C(n,k)</summary>
        private static long Comb(long n, long k)
        {
            // Out-of-range arguments give 0 ways rather than throwing.
            if (k < 0 || n < 0 || k > n) return 0;
            if (k == 0 || k == n) return 1;
            // C(n,k) = C(n,n-k), so the loop runs at most n/2 times.
            if (k > n - k) k = n - k;
            long r = 1;
            // After step i, r equals C(n-k+i, i), so each division is exact. For C(11,3): 9, then
            // 9*10/2 = 45, then 45*11/3 = 165.
            for (long i = 1; i <= k; i++) r = r * (n - k + i) / i;
            return r;
        }

        /// <summary>索引空间（理论号码数）；P 超过 MaxSpace 即提前返回</summary>
        private static long Space(Models.V6YL.V6BetContentEnc h)
        {
            // A return of 0 makes both TryEncode and Decode reject the header.
            if (h.k <= 0 || h.b <= 0) return 0;
            switch (h.mo)
            {
                case "P":
                    long sp = 1;
                    // Returns as soon as the product passes MaxSpace, so large k or b cannot make
                    // the product grow further.
                    for (int i = 0; i < h.k; i++) { sp *= h.b; if (sp > MaxSpace) return sp; }
                    return sp;
                case "C":
                    // Sets of k distinct values from b, e.g. C(11,3) = 165 for 11X5 前三组选.
                    return Comb(h.b, h.k);
                case "M":
                    // Multisets of size k from b values, e.g. C(12,3) = 220 for b 10 and k 3.
                    return Comb(h.b + h.k - 1, h.k);
                default:
                    return 0;
            }
        }

        /// <summary>解析 bet 为 k 个位值（位值 = 数字 - o）；长度/字符不符返回 null</summary>
        private static int[] ParseBet(string bet, Models.V6YL.V6BetContentEnc h)
        {
            // Bets with separators, spaces or the wrong length return null here.
            if (bet == null || bet.Length != h.k * h.w) return null;
            int[] v = new int[h.k];
            for (int i = 0; i < h.k; i++)
            {
                int t = 0;
                for (int j = 0; j < h.w; j++)
                {
                    char c = bet[i * h.w + j];
                    if (c < '0' || c > '9') return null;
                    // Each value is read as w base-10 digits, e.g. "07" becomes 7 before o is
                    // subtracted.
                    t = t * 10 + (c - '0');
                }
                v[i] = t - h.o;
            }
            return v;
        }

        /// <summary>玩法规则校验（编码、解码共用）</summary>
        private static bool Validate(int[] v, Models.V6YL.V6BetContentEnc h)
        {
            if (v.Length != h.k) return false;
            // After the offset, every value must lie in 0..b-1.
            foreach (int x in v) if (x < 0 || x >= h.b) return false;
            // All the rules below compare the count of distinct values with k, cu or 1.
            int distinct = v.Distinct().Count();
            // C mode always needs all-different values, even without cd.
            if (h.mo == "C" && distinct != h.k) return false;
            if (h.cd == 1 && distinct != h.k) return false;
            if (h.cu != 0 && distinct != h.cu) return false;
            if (h.cl == 1 && distinct == 1) return false;
            return true;
        }

        /// <summary>号码 → 0..space-1 的排序号（P 多进制；C/M 组合数系统排序）</summary>
        private static long ToIndex(int[] v, Models.V6YL.V6BetContentEnc h)
        {
            if (h.mo == "P")
            {
                long idx = 0;
                // Mixed-radix number with the first value most significant: "345" in base 10 gives
                // 345.
                foreach (int x in v) idx = idx * h.b + x;
                return idx;
            }
            int[] a = v.OrderBy((x) => x).ToArray();
            int n = h.b;
            if (h.mo == "M")
            {
                // Adding i to the i-th sorted value makes a multiset strictly increasing over
                // b+k-1 values, e.g. {1,1,2} becomes {1,2,4}.
                for (int i = 0; i < a.Length; i++) a[i] += i;
                n = h.b + h.k - 1;
            }
            long r = 0; int prev = -1;
            for (int i = 0; i < a.Length; i++)
            {
                // Lexicographic combination rank: for each skipped smaller value t, add the number
                // of endings that start with t. For n 11 and k 2, {0,2} skips t = 1 and adds
                // C(9,0) = 1, so it ranks 1, just after {0,1}.
                for (int t = prev + 1; t < a[i]; t++) r += Comb(n - 1 - t, h.k - i - 1);
                prev = a[i];
            }
            return r;
        }

        /// <summary>排序号 → 位值数组（解码还原，o 偏移由调用方套）</summary>
        private static int[] FromIndex(long idx, Models.V6YL.V6BetContentEnc h)
        {
            int[] a = new int[h.k];
            if (h.mo == "P")
            {
                // Takes digits from the right by repeated mod and divide, the reverse of ToIndex.
                for (int i = h.k - 1; i >= 0; i--)
                {
                    a[i] = (int)(idx % h.b);
                    idx /= h.b;
                }
                return a;
            }
            int n = h.mo == "M" ? h.b + h.k - 1 : h.b;
            long rem = idx; int x0 = 0;
            for (int i = 0; i < h.k; i++)
            {
                while (true)
                {
                    // c counts combinations whose value at position i is x0. When rem is at least
                    // c, that whole block is skipped and x0 moves up.
                    long c = Comb(n - 1 - x0, h.k - i - 1);
                    if (rem < c) break;
                    rem -= c; x0++;
                }
                // x0 is advanced past the chosen value so the next position is strictly greater.
                a[i] = x0; x0++;
            }
            // Undoes the +i shift from ToIndex, giving back sorted values with repeats.
            if (h.mo == "M") for (int i = 0; i < h.k; i++) a[i] -= i;
            return a;
        }

        // ================= 内部：deflate / base64 =================

        /// <summary>deflate（原始 deflate 流，无 zlib 头）</summary>
        private static byte[] Deflate(byte[] data)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                // leaveOpen keeps ms usable after ds is disposed. Disposing ds writes the last
                // compressed block, so ToArray must run after the inner using ends.
                using (System.IO.Compression.DeflateStream ds = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionLevel.Optimal, true))
                {
                    ds.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>inflate；解压输出保护上限 1MB</summary>
        private static byte[] Inflate(byte[] data)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(data))
            using (System.IO.Compression.DeflateStream ds = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionMode.Decompress))
            using (System.IO.MemoryStream outMs = new System.IO.MemoryStream())
            {
                // Reads in 8 KB chunks so the size check runs during decompression, not after it.
                byte[] buf = new byte[8192];
                int n;
                while ((n = ds.Read(buf, 0, buf.Length)) > 0)
                {
                    outMs.Write(buf, 0, n);
                    // The check follows each write, so output can pass the limit by up to one
                    // buffer before the exception.
                    if (outMs.Length > MaxInflateBytes) throw new FormatException("解压结果超过 1MB");
                }
                return outMs.ToArray();
            }
        }

        /// <summary>base64url 编码（去 = 填充，+→-，/→_）</summary>
        private static string Base64UrlEncode(byte[] data)
        {
            // Strips padding and swaps the two characters that are not URL-safe, so the text can
            // go into a URL or JSON field unchanged.
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>base64url 解码（补 = 填充，-→+，_→/）</summary>
        private static byte[] Base64UrlDecode(string s)
        {
            if (s == null) throw new FormatException("d 为空");
            s = s.Replace('-', '+').Replace('_', '/');
            // A length with remainder 1 cannot come from any byte count, so it is rejected;
            // remainders 2 and 3 get their padding back.
            switch (s.Length % 4)
            {
                case 0: break;
                case 2: s += "=="; break;
                case 3: s += "="; break;
                default: throw new FormatException("base64url 长度不正确");
            }
            return Convert.FromBase64String(s);
        }
    }
    /// <summary>
    /// 验证码配置（从 /auth/app_id 接口获取）
    /// Provider: "tencent" 或 "geetest"
    /// SceneId: 腾讯场景 ID 或 极验 captchaid
    /// Prefix: 腾讯前缀 或 极验 riskApiAddress
    /// </summary>
    public class CaptchaConfig
    {
        /// <summary>
        /// Defaults in GetCaptchaConfig: the fallback provider string when the response gives none.
        /// </summary>
        public string Provider { get; set; }
        public string SceneId { get; set; }
        public string Prefix { get; set; }
        public string AppId { get; set; }
    }

    /// <summary>
    /// v6 平台加密工具类
    /// 提供 Fernet 加密/解密 + 验证码检测接口调用
    /// </summary>
    public class V6Helper
    {
        /// <summary>
        /// 加密开关：true=启用，false=禁用
        /// </summary>
        public static bool IsEncrypt { get; set; }

        /// <summary>
        /// Fernet 密钥
        /// </summary>
        public static string Key
        {
            // The same key serves EncodeData and DecodeResult, so both directions must use this
            // one value.
            get { return "FEzFT-qLQKpPlhzJqvcN1oYAai7hS-XK7V5bu2B249U="; }
        }

        /// <summary>
        /// 数据加密并包装为 {"x_data": "..."}
        /// </summary>
        public static string EncodeData(string data)
        {
            // 如果关闭加密，直接返回原始数据
            if (!IsEncrypt)
            {
                return data;
            }

            // The ciphertext replaces the payload and is sent as the x_data field of a serialized
            // V6EncodeInput.
            data = Cryptography.Fernet.Encrypt(Key, data, true);
            V6EncodeInput encodeData = new V6EncodeInput
            {
                x_data = data
            };

            return JsonConvert.SerializeObject(encodeData);
        }

        /// <summary>
        /// 解析 {"x_data": "..."} 并解密后反序列化为指定类型
        /// 解密失败时按明文响应直接解析
        /// </summary>
        public static T DecodeResult<T>(string json)
        {
            // 如果加密关闭，直接解析明文响应
            if (!IsEncrypt)
            {
                // With the flag off, the response is parsed directly as T.
                return JsonConvert.DeserializeObject<T>(json);
            }

            try
            {
                // A missing x_data, bad JSON or failed decryption all lead to the catch below.
                V6EncodeResult encodeData = JsonConvert.DeserializeObject<V6EncodeResult>(json);
                string decrypted = Cryptography.Fernet.Decrypt(Key, encodeData.x_data);
                return JsonConvert.DeserializeObject<T>(decrypted);
            }
            catch (Exception)
            {
                // x_data 解析失败时，尝试明文解析（接口未加密）
                return JsonConvert.DeserializeObject<T>(json);
            }
        }

        /// <summary>
        /// 期号格式化：若包含当前年份，则去掉年份之前的部分（从年份处截取）；
        /// 不包含则原样返回
        /// </summary>
        public static string FormatExpect(string expect)
        {
            // The match is on the current year's text, so the result depends on the system clock.
            // A match at offset 2 drops the first two characters.
            string year = DateTime.Now.Year.ToString();
            int idx = expect.IndexOf(year);                                                 //不包含当前年份：原样返回
            if (idx < 0) return expect;
            return expect.Substring(idx);                                                   //从年份位置截取
        }

        /// <summary>
        /// 调用 /auth/app_id 检测接口，获取验证码配置
        /// 不需要验证码或接口异常时返回 null
        /// 需要验证码时返回 provider（tencent/geetest）及对应配置
        /// </summary>
        public static CaptchaConfig GetCaptchaConfig()
        {
            // The platform line is used both to build the URL and as the last argument to the
            // request.
            string url = AppConfig.Platform.GetLine() + "/auth/app_id";
            string content = string.Empty;
            HttpHelper.GetResponse1(ref content, url, "GET", string.Empty, AppConfig.Platform.GetLine(), 10000, "UTF-8", true, "", false, null);
            // The null-conditional handles empty or unparsable content that deserializes to null.
            V6CheckResult result = JsonConvert.DeserializeObject<V6CheckResult>(content);
            if (!string.IsNullOrEmpty(result?.x_data))
            {
                // The flag is only ever set to true here, never cleared, so one encrypted response
                // switches on encryption for all later calls.
                IsEncrypt = true;
            }

            V6LoginResult loginResult;
            try
            {
                // Decodes the same content through the flag just set; any exception means no
                // captcha config.
                loginResult = DecodeResult<V6LoginResult>(content);
            }
            catch
            {
                return null;
            }
            // A config is returned only when the code is "200" and the captcha flag is set; all
            // other results give null.
            if (loginResult?.code == "200" && loginResult.data.captcha)
            {
                return new CaptchaConfig
                {
                    Provider = loginResult.data.captcha_provider ?? "tencent",
                    SceneId = loginResult.data.scene_id ?? "",
                    Prefix = loginResult.data.prefix ?? "",
                    AppId = loginResult.data.app_id ?? "YOUR_CAPTCHA_APP_ID"
                };
            }
            return null;
        }

        /// <summary>
        /// 检测平台是否需要验证码
        /// 返回 true = 需要验证码，false = 不需要或接口不可用
        /// </summary>
        public static bool IsCaptcha()
        {
            // Each call makes a new request to the auth endpoint and may switch on IsEncrypt as a
            // side effect.
            CaptchaConfig config = GetCaptchaConfig();
            return config != null;
        }
    }
}
