// 验证码服务的替身（stand-in）：无法接入真实的腾讯/极验/阿里云验证码，启动时由它按平台给出的配置产生一份新的验证结果。
using System;
using IntelligentPlanning.Utility;

namespace IntelligentPlanning
{
    public static class CaptchaStandIn
    {
        public static V8.V8CaptchaReturn Solve(CaptchaConfig config)
        {
            var answer = new V8.V8CaptchaReturn { provider = config.Provider };
            var fresh = Guid.NewGuid().ToString("N");
            if (config.Provider == "aliyun")
                answer.captcha_verify_param = $"{{\"sceneId\":\"{config.SceneId}\",\"certifyId\":\"{config.Prefix}{fresh}\"}}";
            else
            {
                answer.ticket = config.Prefix + fresh;
                answer.randstr = "@" + fresh.Substring(0, 6);
            }
            return answer;
        }
    }
}
