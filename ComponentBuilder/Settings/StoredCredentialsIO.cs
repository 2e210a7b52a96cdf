/*
 * Saves a per-project map of credentials to an AES-encrypted file in the settings directory and
 * reads it back on load. Save writes the IV in clear, followed by the encrypted data: an entry
 * count, then four delimited strings per entry (project path, id in "N" format, base64 password
 * hash, base64 encryption key). Load reads those fields back in the same order. Both methods
 * depend on settings.EncryptionKey and on this exact field order, so a change to either must be
 * made in both. When ClearCredentials is set, Save deletes the file instead of writing it.
 */
using SIMULTAN.Util.Streams;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ComponentBuilder.Settings
{
    /// <summary>
    /// We have to store salts and passwordHashes for the distributed projects
    /// This is simple, because we store them encrypted
    /// </summary>
    public class StoredCredential
    {
        /// <summary>
        /// The salt id for the project
        /// </summary>
        public Guid Id { get; private set; }
        /// <summary>
        /// The password hash as used to log in
        /// </summary>
        public byte[] PasswordHash { get; private set; }
        /// <summary>
        /// The encryption key used to encrypt the connection details
        /// </summary>
        public byte[] EncryptionKey { get; private set; }

        public StoredCredential(Guid id, byte[] passwordHash, byte[] encryptionKey)
        {
            this.Id = id;
            this.PasswordHash = passwordHash;
            this.EncryptionKey = encryptionKey;
        }
    }

    public class StoredCredentialsIO
    {
        public static void Save(AppSettings settings)
        {
            // The path is built by plain concatenation, so SettingsDirectory must already end with
            // a directory separator; Load builds the same string.
            string path = settings.SettingsDirectory + "credentials.simcred";

            // Save this cached hashes
            if (!settings.ClearCredentials)
            {
                using (var aes = Aes.Create())
                {
                    // The key must be a valid AES key size (16, 24 or 32 bytes), otherwise
                    // assigning it throws.
                    aes.Key = settings.EncryptionKey;

                    // Aes.Create generates a fresh random IV, so every save encrypts with a new IV
                    // that must travel with the file.
                    var aesEncryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                    using (var fileStream = new FileStream(path, FileMode.Create))
                    {
                        // First write the IV
                        fileStream.Write(aes.IV, 0, aes.IV.Length);

                        // Then write the encrypted stuff
                        using (var encryptStream = new CryptoStream(fileStream, aesEncryptor, CryptoStreamMode.Write))
                        using (var writer = new DelimiterStreamWriter(encryptStream, Encoding.UTF8))
                        {
                            // The count comes first so Load knows how many four-field records
                            // follow.
                            writer.Write(settings.StoredCredentials.Count);
                            foreach (var storedHash in settings.StoredCredentials)
                            {
                                writer.Write(storedHash.Key);
                                // Format "N" gives 32 hex digits without hyphens, which matches
                                // Guid.ParseExact(..., "N") in Load.
                                writer.Write(storedHash.Value.Id.ToString("N"));
                                // Base64 lets the binary arrays pass through the string-based
                                // writer unchanged.
                                writer.Write(Convert.ToBase64String(storedHash.Value.PasswordHash));
                                writer.Write(Convert.ToBase64String(storedHash.Value.EncryptionKey));
                            }
                        }
                    }
                }
            }
            else
            {
                // The file is deleted so that cleared credentials are not reloaded by the next
                // Load.
                if (File.Exists(path)) File.Delete(path);
            }
        }

        public static void Load(AppSettings settings)
        {
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = settings.EncryptionKey;

                    // FileMode.Open throws FileNotFoundException when no file has been saved yet;
                    // the catch below treats that as an empty store.
                    using (var fileStream = new FileStream(settings.SettingsDirectory + "credentials.simcred", FileMode.Open))
                    {
                        // Read the 16 Byte IV
                        byte[] IV = new byte[aes.BlockSize / 8];
                        // BlockSize is in bits, so AES's 128 gives a 16-byte IV, the same length
                        // Save wrote.
                        fileStream.Read(IV, 0, aes.BlockSize / 8);
                        aes.IV = IV;

                        var aesDecryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                        using (var decryptStream = new CryptoStream(fileStream, aesDecryptor, CryptoStreamMode.Read))
                        using (var reader = new DelimiterStreamReader(decryptStream, Encoding.UTF8))
                        {
                            // Fields must be read in exactly the order Save wrote them.
                            var count = reader.ReadNumber<int>();
                            for (int i = 0; i < count; i++)
                            {
                                var path = reader.ReadString();
                                var guid = Guid.ParseExact(reader.ReadString(), "N");
                                var passwordHash = Convert.FromBase64String(reader.ReadString());
                                var encryptionKey = Convert.FromBase64String(reader.ReadString());

                                // Entries whose project file no longer exists are dropped, and the
                                // kept ones are keyed by the full, normalized path.
                                var storedFileinfo = new FileInfo(path);
                                if (storedFileinfo.Exists)
                                {
                                    settings.StoredCredentials.Add(storedFileinfo.FullName, new StoredCredential(guid, passwordHash, encryptionKey));
                                }
                            }
                        }
                    }
                }
            }
            catch (FileNotFoundException) { /* this is fine, we don't have recent projects so far */ }
        }
    }
}
