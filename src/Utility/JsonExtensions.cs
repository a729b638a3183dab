using Newtonsoft.Json;

namespace IntelligentPlanning.Utility
{
    public static class JsonExtensions
    {
        // 序列化时略去 null 成员（压缩单不送 bet_content）
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }
    }
}
