using System.Collections.Generic;

namespace IntelligentPlanning.Models.V6YL
{
    // 加密包装 {"x_data": "..."}
    public class V6EncodeInput
    {
        public string x_data { get; set; }
    }

    public class V6EncodeResult
    {
        public string x_data { get; set; }
    }

    // 站点加密检测
    public class V6CheckResult
    {
        public string x_data { get; set; }
    }

    public class V6LoginInput
    {
        public string username { get; set; }
        public string password { get; set; }
        public bool is_ai { get; set; }
        public string google_code { get; set; }
        public string ticket { get; set; }
        public string rand_str { get; set; }
        public string captcha_verify_param { get; set; }
    }

    public class V6LoginResult
    {
        public string code { get; set; }
        public string message { get; set; }
        public bool success { get; set; }
        public V6LoginData data { get; set; }
    }

    public class V6LoginData
    {
        public string token_type { get; set; }
        public string token { get; set; }
        public string refresh_token { get; set; }
        public bool captcha { get; set; }
        public string captcha_provider { get; set; }
        public string scene_id { get; set; }
        public string prefix { get; set; }
        public string app_id { get; set; }
    }

    public class V6RefreshToken
    {
        public string refresh_token { get; set; }
    }

    public class V6MemberInfo
    {
        public V6Account account { get; set; }
    }

    public class V6Account
    {
        public decimal balance { get; set; }
        public decimal balance_trx { get; set; }
        public decimal balance_cny { get; set; }
    }

    public class V6NewLottery
    {
        public List<V6Lottery> data { get; set; }
    }

    public class V6Lottery
    {
        public string id { get; set; }
        public string name { get; set; }
        public decimal pump_rate { get; set; }
    }

    public class V6RateResult
    {
        public V6Rate data { get; set; }
    }

    public class V6Rate
    {
        public decimal lott_odds { get; set; }
    }

    // 玩法规则: 彩种 → 玩法组 → 规则
    public class V6Rules
    {
        public List<V6RuleGroup> data { get; set; }
    }

    public class V6RuleGroup
    {
        public string name { get; set; }
        public List<V6RuleTeam> team { get; set; }
    }

    public class V6RuleTeam
    {
        public string name { get; set; }
        public List<V6Rule> rule { get; set; }
    }

    public class V6Rule
    {
        public string id { get; set; }
        public string name { get; set; }
        public string full_name { get; set; }
        public bool active { get; set; }
        public string odds { get; set; }
        public int solo_bets { get; set; }
        public bool allow_extra_pump { get; set; }
        public decimal extra_pump_rate { get; set; }
    }

    public class V6BetInput
    {
        public string auto_type { get; set; }
        public int game_id { get; set; }
        public int currency { get; set; }
        public List<V6BetContent> bet_contents { get; set; }
        public List<V6BetMultiple> bet_multiple { get; set; }
    }

    public class V6BetContent
    {
        public string rule_id { get; set; }
        public string bet_content { get; set; }
        public V6BetContentEnc bet_content_enc { get; set; }
        public decimal amount_unit { get; set; }
        public int bets_nums { get; set; }
        public string multiple { get; set; }
        public decimal bet_amount { get; set; }
        public bool solo { get; set; }
        public decimal min_single_bet_bonus { get; set; }
    }

    // 追号: 只送空列表
    public class V6BetMultiple
    {
    }

    public class V6BetResult
    {
        public string message { get; set; }
        public string periods { get; set; }
    }

    // 压缩下注内容
    public class V6BetContentEnc
    {
        public int v { get; set; }
        public int k { get; set; }
        public int b { get; set; }
        public int w { get; set; }
        public int o { get; set; }
        public int cd { get; set; }
        public int cu { get; set; }
        public int cl { get; set; }
        public int n { get; set; }
        public string mo { get; set; }
        public string pos { get; set; }
        public string m { get; set; }
        public string d { get; set; }
    }
}
