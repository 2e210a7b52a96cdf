using ParameterStructure.Component;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ParameterStructure.Users
{
    /// <summary>
    /// Reads and writes the user file of a project (extension simuser). The file is encrypted with AES-256-CBC and
    /// authenticated with HMAC-SHA256; both keys are derived from the key passed in (the application's encryption key).
    /// 
    /// File layout: IV (16 bytes), cipher text, HMAC over IV and cipher text (32 bytes).
    /// The plain text has one line per entry: a format line, the number of users, and per user the id, the name (Base64 of
    /// UTF-8), the password hash (Base64), the encrypted project key (Base64) and the role (number).
    /// </summary>
    public static class UserFileIO
    {
        private const string FormatLine = "SIMUSERS 1";
        private const int IvSize = 16;
        private const int MacSize = 32;

        /// <summary>
        /// Writes the users to the file. An existing file is overwritten.
        /// </summary>
        /// <param name="users">The users to write</param>
        /// <param name="key">The key the file is encrypted with (at least 16 bytes)</param>
        public static void Save(FileInfo file, IEnumerable<User> users, byte[] key)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            if (users == null) throw new ArgumentNullException(nameof(users));
            CheckKey(key);

            var plain = Encoding.UTF8.GetBytes(Serialize(users));
            var (encKey, macKey) = DeriveKeys(key);
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = encKey;
                    aes.GenerateIV();
                    byte[] cipher;
                    using (var encryptor = aes.CreateEncryptor())
                        cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);

                    byte[] mac;
                    using (var hmac = new HMACSHA256(macKey))
                    {
                        hmac.TransformBlock(aes.IV, 0, aes.IV.Length, null, 0);
                        hmac.TransformFinalBlock(cipher, 0, cipher.Length);
                        mac = hmac.Hash;
                    }

                    using (var stream = new FileStream(file.FullName, FileMode.Create, FileAccess.Write))
                    {
                        stream.Write(aes.IV, 0, aes.IV.Length);
                        stream.Write(cipher, 0, cipher.Length);
                        stream.Write(mac, 0, mac.Length);
                    }
                }
            }
            finally
            {
                Array.Clear(plain, 0, plain.Length);
                Array.Clear(encKey, 0, encKey.Length);
                Array.Clear(macKey, 0, macKey.Length);
            }
        }

        /// <summary>
        /// Reads the users from the file
        /// </summary>
        /// <param name="key">The key the file was encrypted with</param>
        /// <exception cref="CryptographicException">The key does not fit or the file was changed</exception>
        /// <exception cref="InvalidDataException">The file is no user file</exception>
        public static List<User> Load(FileInfo file, byte[] key)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            CheckKey(key);

            var data = File.ReadAllBytes(file.FullName);
            if (data.Length < IvSize + 16 + MacSize)
                throw new InvalidDataException("The file is too short to be a user file");

            var (encKey, macKey) = DeriveKeys(key);
            try
            {
                byte[] mac;
                using (var hmac = new HMACSHA256(macKey))
                    mac = hmac.ComputeHash(data, 0, data.Length - MacSize);

                int diff = 0;
                for (int i = 0; i < MacSize; i++)
                    diff |= mac[i] ^ data[data.Length - MacSize + i];
                if (diff != 0)
                    throw new CryptographicException("The user file does not match the key or has been changed");

                var iv = new byte[IvSize];
                Buffer.BlockCopy(data, 0, iv, 0, IvSize);
                byte[] plain;
                using (var aes = Aes.Create())
                {
                    aes.Key = encKey;
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                        plain = decryptor.TransformFinalBlock(data, IvSize, data.Length - IvSize - MacSize);
                }

                try
                {
                    return Deserialize(Encoding.UTF8.GetString(plain));
                }
                finally
                {
                    Array.Clear(plain, 0, plain.Length);
                }
            }
            finally
            {
                Array.Clear(encKey, 0, encKey.Length);
                Array.Clear(macKey, 0, macKey.Length);
            }
        }

        private static string Serialize(IEnumerable<User> users)
        {
            var lines = new List<string>();
            foreach (var user in users)
            {
                if (user == null)
                    continue;
                lines.Add(user.Id.ToString("N"));
                lines.Add(Convert.ToBase64String(Encoding.UTF8.GetBytes(user.Name ?? string.Empty)));
                lines.Add(Convert.ToBase64String(user.PasswordHash ?? new byte[0]));
                lines.Add(Convert.ToBase64String(user.EncryptedEncryptionKey ?? new byte[0]));
                lines.Add(((int)user.Role).ToString(CultureInfo.InvariantCulture));
            }

            var sb = new StringBuilder();
            sb.Append(FormatLine).Append('\n');
            sb.Append((lines.Count / 5).ToString(CultureInfo.InvariantCulture)).Append('\n');
            foreach (var line in lines)
                sb.Append(line).Append('\n');
            return sb.ToString();
        }

        private static List<User> Deserialize(string text)
        {
            var lines = text.Split('\n');
            if (lines.Length < 2 || lines[0] != FormatLine)
                throw new InvalidDataException("The file is no user file");
            if (!int.TryParse(lines[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int count) || count < 0 ||
                lines.Length < 2 + count * 5)
                throw new InvalidDataException("The user file is damaged");

            var users = new List<User>(count);
            try
            {
                for (int i = 0; i < count; i++)
                {
                    int l = 2 + i * 5;
                    var id = Guid.ParseExact(lines[l], "N");
                    var name = Encoding.UTF8.GetString(Convert.FromBase64String(lines[l + 1]));
                    var hash = Convert.FromBase64String(lines[l + 2]);
                    var encryptedKey = Convert.FromBase64String(lines[l + 3]);
                    var role = (ComponentManagerType)int.Parse(lines[l + 4], NumberStyles.Integer, CultureInfo.InvariantCulture);
                    users.Add(new User(id, name, hash, encryptedKey, role));
                }
            }
            catch (FormatException e)
            {
                throw new InvalidDataException("The user file is damaged", e);
            }
            return users;
        }

        private static void CheckKey(byte[] key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            if (key.Length < 16)
                throw new ArgumentException("The key needs at least 16 bytes", nameof(key));
        }

        /// <summary>
        /// Derives separate keys for encryption and authentication from the given key
        /// </summary>
        private static (byte[], byte[]) DeriveKeys(byte[] key)
        {
            using (var hmac = new HMACSHA256(key))
            {
                var encKey = hmac.ComputeHash(Encoding.ASCII.GetBytes("simuser-encryption"));
                var macKey = hmac.ComputeHash(Encoding.ASCII.GetBytes("simuser-authentication"));
                return (encKey, macKey);
            }
        }
    }
}
