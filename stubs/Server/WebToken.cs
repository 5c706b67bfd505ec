// Replacement for the MagicLens backend: its JSON web tokens (header.payload.signature, HMAC-SHA256 with a key made
// at start). The parts are standard base64 without padding, as the app decodes the payload. A token carries the
// user's id, names and rights from the data folder and expires after a day.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace MagicLens.Server
{
    internal sealed class WebToken
    {
        private static readonly string Header = Encode(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
        private readonly byte[] key = RandomNumberGenerator.GetBytes(32);

        /// <summary>A signed token with this payload and an expiry a day from now.</summary>
        public string Issue(JsonObject payload)
        {
            payload["exp"] = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds();
            string signed = Header + "." + Encode(Encoding.UTF8.GetBytes(payload.ToJsonString()));
            return signed + "." + Sign(signed);
        }

        /// <summary>The payload of a token this server signed and that has not expired, else null.</summary>
        public JsonObject Check(string token)
        {
            string[] parts = (token ?? "").Split('.');
            if (parts.Length != 3 || !CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Sign(parts[0] + "." + parts[1])), Encoding.ASCII.GetBytes(parts[2])))
            {
                return null;
            }
            JsonObject payload = JsonNode.Parse(Convert.FromBase64String(parts[1].PadRight((parts[1].Length + 3) / 4 * 4, '='))).AsObject();
            return (long)payload["exp"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? payload : null;
        }

        private string Sign(string signed)
        {
            return Encode(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(signed)));
        }

        private static string Encode(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=');
        }
    }
}
