using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Security
{
    /// <summary>
    /// PlayerPrefs whose string values are stored encrypted (AES, with a key made from the app's secret and the
    /// device's identifier, so the stored values are only readable by this app on this device).
    /// </summary>
    public static class SecurePlayerPrefs
    {
        private const string AppSecret = "Lorsavo.MagicLens/SecurePlayerPrefs";

        private static byte[] Key
        {
            get { return SHA256.HashData(Encoding.UTF8.GetBytes(AppSecret + "/" + SystemInfo.deviceUniqueIdentifier)); }
        }

        /// <summary>
        /// The value stored under the key, or "" when there is none.
        /// </summary>
        public static string GetString(string key)
        {
            if (!PlayerPrefs.HasKey(key))
            {
                return "";
            }
            byte[] stored = Convert.FromBase64String(PlayerPrefs.GetString(key));
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(stored, iv, iv.Length);
                byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(stored, iv.Length, stored.Length - iv.Length), iv);
                return Encoding.UTF8.GetString(plain);
            }
        }

        public static void SetString(string key, string value)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(value), aes.IV);
                byte[] stored = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(stored, 0);
                cipher.CopyTo(stored, aes.IV.Length);
                PlayerPrefs.SetString(key, Convert.ToBase64String(stored));
            }
        }

        public static bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public static void DeleteKey(string key)
        {
            PlayerPrefs.DeleteKey(key);
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }
    }
}
