// 平台替身（stand-in）：真实的 V6 系列平台无法接入，本服务只在本机扮演平台，实现程序调用的接口，状态保存在内存中。
// dotnet run --project stubs/V6Platform -- --urls http://127.0.0.1:PORT --user NAME:PASSWORD:BALANCE [--encrypt KEY] [--captcha tencent|geetest|aliyun] [--google CODE]
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Cryptography;

var accounts = new Dictionary<string, Account>();
string encryptKey = null, captcha = null, google = null;
for (var i = 0; i + 1 < args.Length; i++)
{
    if (args[i] == "--user")
    {
        var u = args[i + 1].Split(':');
        var balance = decimal.Parse(u[2], CultureInfo.InvariantCulture);
        accounts[u[0]] = new Account { Name = u[0], Password = u[1], Balance = { [0] = balance, [1] = balance, [3] = balance } };
    }
    if (args[i] == "--encrypt") encryptKey = args[i + 1];
    if (args[i] == "--captcha") captcha = args[i + 1];
    if (args[i] == "--google") google = args[i + 1];
}

var games = new[]
{
    new Game("1", "哈希极速彩", 0.01m, 0.5, "SSC"), new Game("2", "哈希一分彩", 0.01m, 1, "SSC"),
    new Game("3", "哈希三分彩", 0.015m, 3, "SSC"), new Game("4", "哈希五分彩", 0.015m, 5, "SSC"),
    new Game("5", "波场极速彩", 0.01m, 0.5, "SSC"), new Game("6", "波场一分彩", 0.01m, 1, "SSC"),
    new Game("7", "波场三分彩", 0.015m, 3, "SSC"), new Game("8", "波场五分彩", 0.015m, 5, "SSC"),
    new Game("9", "极速11选5", 0.01m, 1, "11X5"), new Game("10", "极速PK10", 0.01m, 1, "PK10"), new Game("11", "极速快三", 0.01m, 1, "3D")
};
// 玩法表：彩种, 大类, 玩法组, "规则 ID 名称 开奖组合数:中奖组合数[|中奖组合数]; ..."；赔率 = 2 ÷ 单注中奖概率
var ruleTable = new[]
{
    ("SSC", "时时彩", "前三", "1 直选复式 1000:1;2 直选单式 1000:1;6 组三复式 1000:3;7 组六复式 1000:6;9 组选包胆 1000:3|6;10 混合组选 1000:3|6"),
    ("SSC", "时时彩", "中三", "14 直选复式 1000:1;15 直选单式 1000:1;19 组三复式 1000:3;20 组六复式 1000:6;22 组选包胆 1000:3|6;23 混合组选 1000:3|6"),
    ("SSC", "时时彩", "后三", "26 直选复式 1000:1;27 直选单式 1000:1;31 组三复式 1000:3;32 组六复式 1000:6;34 组选包胆 1000:3|6;35 混合组选 1000:3|6"),
    ("SSC", "时时彩", "前二", "38 直选复式 100:1;39 直选单式 100:1;42 组选复式 100:2;43 组选单式 100:2;45 组选包胆 100:2"),
    ("SSC", "时时彩", "后二", "46 直选复式 100:1;47 直选单式 100:1;50 组选复式 100:2;51 组选单式 100:2;53 组选包胆 100:2"),
    ("SSC", "时时彩", "定位胆", "13 定位胆 10:1"),
    ("SSC", "时时彩", "龙虎", "54 万千 100:45|10;55 万百 100:45|10;56 万十 100:45|10;57 万个 100:45|10;58 千百 100:45|10;59 千十 100:45|10;60 千个 100:45|10;61 百十 100:45|10;62 百个 100:45|10;63 十个 100:45|10"),
    ("SSC", "时时彩", "新龙虎", "64 万千 100:45;65 万百 100:45;66 万十 100:45;67 万个 100:45;68 千百 100:45;69 千十 100:45;70 千个 100:45;71 百十 100:45;72 百个 100:45;73 十个 100:45"),
    ("SSC", "时时彩", "任二", "74 直选复式 100:1;75 直选单式 100:1;76 直选和值 100:1;77 组选复式 100:2;78 组选单式 100:2;79 组选和值 100:2"),
    ("SSC", "时时彩", "任三", "80 直选复式 1000:1;81 直选单式 1000:1;82 直选和值 1000:1;83 组三复式 1000:3;84 组三单式 1000:3;85 组六复式 1000:6;86 组六单式 1000:6;87 混合组选 1000:3|6;88 组选和值 1000:3|6"),
    ("SSC", "时时彩", "不定位", "113 前三一码 1000:271;114 前三二码 1000:54;115 中三一码 1000:271;116 中三二码 1000:54;117 后三一码 1000:271;118 后三二码 1000:54;" +
        "146 前四一码 10000:3439;147 前四二码 10000:974;148 后四一码 10000:3439;149 后四二码 10000:974;150 五星一码 100000:40951;151 五星二码 100000:14670;152 五星三码 100000:4350"),
    ("SSC", "时时彩", "后四", "127 直选复式 10000:1;128 直选单式 10000:1;130 组选24 10000:24;131 组选12 10000:12;132 组选6 10000:6;133 组选4 10000:4"),
    ("SSC", "时时彩", "任四", "141 直选复式 10000:1;142 直选单式 10000:1;143 组选24 10000:24;144 组选12 10000:12;145 组选6 10000:6"),
    ("SSC", "时时彩", "五星", "153 直选复式 100000:1;154 直选单式 100000:1;156 组选120 100000:120;157 组选60 100000:60"),
    ("SSC", "时时彩", "趣味", "162 一帆风顺 100000:40951;163 好事成双 100000:8146"),
    ("11X5", "11选5", "定位胆", "174 定位胆 11:1"),
    ("11X5", "11选5", "直选", "167 前三直选单式 990:1;171 前二直选单式 110:1"),
    ("11X5", "11选5", "任选复式", "176 一中一 462:210;177 二中二 462:84;178 三中三 462:28;179 四中四 462:7;180 五中五 462:1"),
    ("11X5", "11选5", "任选单式", "184 一中一 462:210;185 二中二 462:84;186 三中三 462:28;187 四中四 462:7;188 五中五 462:1"),
    ("PK10", "PK10", "猜前", "193 猜前二复式 90:1;194 猜前二单式 90:1;195 猜前三复式 720:1;196 猜前三单式 720:1;197 猜前四复式 5040:1;198 猜前四单式 5040:1;199 猜前五复式 30240:1;200 猜前五单式 30240:1"),
    ("PK10", "PK10", "定位胆", "201 定位胆 10:1"),
    ("3D", "快三", "和值", "224 和值 216:1|3|6|10|15|21|25|27|27|25|21|15|10|6|3|1"),
    ("3D", "快三", "二同号", "225 单选复式 216:3;226 复选 216:16"),
    ("3D", "快三", "二不同号", "227 标准 216:30"),
    ("3D", "快三", "三同号", "228 单选 216:1"),
    ("3D", "快三", "三不同号", "229 标准 216:6"),
    ("3D", "快三", "单号", "232 复选 216:91"),
};
var rules = ruleTable.SelectMany(t => t.Item4.Split(';').Select(r =>
{
    var p = r.Split(' ');
    var chance = p[2].Split(':');
    var total = decimal.Parse(chance[0]);
    var odds = string.Join("|", chance[1].Split('|').Select(w => Math.Round(2 * total / decimal.Parse(w), 3).ToString("0.###", CultureInfo.InvariantCulture)));
    return new Rule(t.Item1, t.Item2, t.Item3, p[0], p[1], odds, (int)(total / 100));
})).ToList();

var sessions = new ConcurrentDictionary<string, Account>();   // 令牌 → 账户
var refreshTokens = new ConcurrentDictionary<string, string>();   // 刷新令牌 → 令牌

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
app.UseWebSockets();

IResult Reply(object body, int status = 200)
{
    var json = JsonSerializer.Serialize(body);
    if (encryptKey != null) json = JsonSerializer.Serialize(new { x_data = Fernet.Encrypt(encryptKey, json, true) });
    return Results.Content(json, "application/json", Encoding.UTF8, status);
}

async Task<JsonNode> Read(HttpRequest request)
{
    var text = await new StreamReader(request.Body).ReadToEndAsync();
    var node = JsonNode.Parse(text);
    return encryptKey == null ? node : JsonNode.Parse(Fernet.Decrypt(encryptKey, (string)node["x_data"]));
}

Account Owner(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && sessions.TryGetValue(header.Substring(7), out var account) ? account : null;
}

IResult Issue(Account account)
{
    var token = Guid.NewGuid().ToString("N");
    var refresh = Guid.NewGuid().ToString("N");
    sessions[token] = account;
    refreshTokens[refresh] = token;
    return Reply(new { success = true, message = "登录成功", data = new { token_type = "Bearer", token, refresh_token = refresh } });
}

IResult Unauthorized() => Reply(new { message = "未登录或登录已失效" }, 401);

app.MapGet("/api/sites/info/{host}", (string host) => Reply(new { code = "200", data = new { host } }));

app.MapGet("/auth/app_id", () => Reply(new
{
    code = "200",
    data = new { captcha = captcha != null, captcha_provider = captcha, scene_id = captcha == null ? null : "scene-" + captcha, prefix = captcha == null ? null : "t03", app_id = captcha == null ? null : "189900000" }
}));

app.MapPost("/auth/login", async (HttpRequest request) =>
{
    var body = await Read(request);
    var answered = captcha == "aliyun" ? !string.IsNullOrEmpty((string)body["captcha_verify_param"])
        : !string.IsNullOrEmpty((string)body["ticket"]) && !string.IsNullOrEmpty((string)body["rand_str"]);
    if (captcha != null && !answered) return Reply(new { code = "40091", message = "请先完成验证码" }, 400);
    if (!accounts.TryGetValue((string)body["username"] ?? "", out var account) || account.Password != (string)body["password"])
        return Reply(new { code = "40001", message = "用户名或密码错误" }, 400);
    var googleCode = (string)body["google_code"];
    if (google != null && string.IsNullOrEmpty(googleCode)) return Reply(new { code = "40045", message = "请输入谷歌验证码" }, 400);
    if (google != null && googleCode != google) return Reply(new { code = "40046", message = "谷歌验证码错误" }, 400);
    return Issue(account);
});

app.MapPost("/auth/refresh/token", async (HttpRequest request) =>
{
    var body = await Read(request);
    if (!refreshTokens.TryRemove((string)body["refresh_token"] ?? "", out var token) || !sessions.TryRemove(token, out var account))
        return Reply(new { code = "40010", message = "无效的令牌" }, 400);
    return Issue(account);
});

app.MapGet("/api/users/i/info", (HttpRequest request) =>
{
    var account = Owner(request);
    if (account == null) return Unauthorized();
    lock (account) return Reply(new { account = new { balance = account.Balance[0], balance_trx = account.Balance[1], balance_cny = account.Balance[3] } });
});

app.MapGet("/api/games/new_lott", () => Reply(new { data = games.Select(g => new { id = g.Id, name = g.Name, pump_rate = g.PumpRate, interval = g.Interval }) }));

app.MapGet("/api/agents/i/real/rate", (HttpRequest request) =>
{
    var account = Owner(request);
    return account == null ? Unauthorized() : Reply(new { data = new { lott_odds = account.LottOdds } });
});

app.MapGet("/api/games/rules", () => Reply(new
{
    data = rules.GroupBy(r => r.Group).Select(g => new
    {
        name = g.Key,
        team = g.GroupBy(r => r.Team).Select(t => new
        {
            name = t.Key,
            rule = t.Select(r => new { id = r.Id, name = r.Name, full_name = r.Team + r.Name, active = true, odds = r.Odds, solo_bets = r.SoloBets, allow_extra_pump = false, extra_pump_rate = 0 })
        })
    })
}));

app.MapPost("/api/web_bets/lott", async (HttpRequest request) =>
{
    var account = Owner(request);
    if (account == null) return Unauthorized();
    var body = await Read(request);
    IResult Refuse(string reason) => Reply(new { message = reason }, 400);
    var game = games.FirstOrDefault(g => g.Id == body["game_id"]?.ToString());
    if (game == null) return Refuse("游戏不存在");
    var currency = (int)body["currency"];
    if (!account.Balance.ContainsKey(currency)) return Refuse("不支持的币种");
    var contents = body["bet_contents"]?.AsArray();
    if (contents == null || contents.Count == 0) return Refuse("没有注单");
    decimal total = 0;
    foreach (var c in contents)
    {
        var ruleId = (string)c["rule_id"];
        if (!rules.Any(r => r.Id == ruleId && r.Kind == game.Kind)) return Refuse($"玩法 {ruleId} 不存在");
        if (string.IsNullOrEmpty((string)c["bet_content"]) && c["bet_content_enc"] == null) return Refuse("注单内容为空");
        var amount = (decimal)c["bet_amount"];
        var nums = (int)c["bets_nums"];
        if (nums <= 0 || amount != (decimal)c["amount_unit"] * nums * decimal.Parse((string)c["multiple"], CultureInfo.InvariantCulture)) return Refuse("下注金额不符");
        total += amount;
    }
    var now = DateTime.Now;
    var periods = $"{now:yyyyMMdd}-{(int)(now.TimeOfDay.TotalMinutes / game.Interval) + 1:D4}";
    lock (account)
    {
        if (total > account.Balance[currency]) return Refuse("余额不足");
        account.Balance[currency] -= total;
        account.Bets.Add(body);
        var note = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { type = "bet", game = game.Name, periods, amount = total, currency, balance = account.Balance[currency] }));
        foreach (var socket in account.Sockets.Where(s => s.State == WebSocketState.Open))
            socket.SendAsync(note, WebSocketMessageType.Text, true, CancellationToken.None).Wait();
    }
    return Reply(new { message = "下注成功", periods });
});

app.Map("/ws", async (HttpContext context) =>
{
    var account = Owner(context.Request);
    if (!context.WebSockets.IsWebSocketRequest || account == null)
    {
        context.Response.StatusCode = 401;
        return;
    }
    var socket = await context.WebSockets.AcceptWebSocketAsync();
    lock (account) account.Sockets.Add(socket);
    var buffer = new byte[1024];
    try
    {
        while (socket.State == WebSocketState.Open && (await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close) { }
    }
    catch (WebSocketException) { }
    lock (account) account.Sockets.Remove(socket);
});

app.Run();

class Account
{
    public string Name, Password;
    public decimal LottOdds = 1950;
    public Dictionary<int, decimal> Balance = new();   // 币种 0 USDT, 1 TRX, 3 CNY
    public List<JsonNode> Bets = new();
    public List<WebSocket> Sockets = new();
}

record Game(string Id, string Name, decimal PumpRate, double Interval, string Kind);

record Rule(string Kind, string Group, string Team, string Id, string Name, string Odds, int SoloBets);
