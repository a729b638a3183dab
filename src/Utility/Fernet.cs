using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Cryptography
{
    /// <summary>
    /// Fernet 对称加密：0x80 | 时间戳(8) | IV(16) | AES-128-CBC 密文 | HMAC-SHA256(32)，整体 URL 安全 base64
    /// </summary>
    public static class Fernet
    {
        public static string Encrypt(string key, string text, bool pPadding)
        {
            byte[] signKey, encKey;
            SplitKey(key, out signKey, out encKey);
            byte[] cipher, iv;
            using (var aes = Aes.Create())
            {
                aes.Key = encKey;
                aes.GenerateIV();
                iv = aes.IV;
                var plain = Encoding.UTF8.GetBytes(text);
                using (var enc = aes.CreateEncryptor()) cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
            }
            var time = BitConverter.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            if (BitConverter.IsLittleEndian) Array.Reverse(time);
            var body = new byte[] { 0x80 }.Concat(time).Concat(iv).Concat(cipher).ToArray();
            using (var hmac = new HMACSHA256(signKey)) body = body.Concat(hmac.ComputeHash(body)).ToArray();
            var token = Convert.ToBase64String(body).Replace('+', '-').Replace('/', '_');
            // pPadding=false 时去掉 base64 的 = 填充
            return pPadding ? token : token.TrimEnd('=');
        }

        public static string Decrypt(string key, string token)
        {
            byte[] signKey, encKey;
            SplitKey(key, out signKey, out encKey);
            var data = FromBase64Url(token);
            if (data.Length < 73 || data[0] != 0x80) throw new CryptographicException("Fernet 令牌格式不正确");
            using (var hmac = new HMACSHA256(signKey))
            {
                var mac = hmac.ComputeHash(data, 0, data.Length - 32);
                if (!mac.SequenceEqual(data.Skip(data.Length - 32))) throw new CryptographicException("Fernet 令牌签名不符");
            }
            using (var aes = Aes.Create())
            {
                aes.Key = encKey;
                aes.IV = data.Skip(9).Take(16).ToArray();
                using (var dec = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 25, data.Length - 57));
            }
        }

        // 密钥前 16 字节签名，后 16 字节加密
        private static void SplitKey(string key, out byte[] signKey, out byte[] encKey)
        {
            var raw = FromBase64Url(key);
            if (raw.Length != 32) throw new CryptographicException("Fernet 密钥须为 32 字节");
            signKey = raw.Take(16).ToArray();
            encKey = raw.Skip(16).ToArray();
        }

        private static byte[] FromBase64Url(string s)
        {
            s = s.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }
    }
}
