using ParameterStructure.Component;
using ParameterStructure.Users;
using System.Security;
using System.Security.Cryptography;
using Xunit;

namespace Tests.Values
{
    public class UserTests
    {
        private static SecureString Secure(string text)
        {
            var s = new SecureString();
            foreach (var c in text)
                s.AppendChar(c);
            return s;
        }

        private static (UsersManager, User, byte[]) ManagerWithUser(string name, string password)
        {
            var key = Enumerable.Range(1, 32).Select(x => (byte)x).ToArray();
            var manager = new UsersManager { EncryptionKey = key };
            var user = new User(Guid.NewGuid(), name, UsersManager.HashPassword(Secure(password)),
                UsersManager.EncryptEncryptionKey(manager.EncryptionKey, Secure(password)), ComponentManagerType.Admin);
            manager.Users.Add(user);
            return (manager, user, key);
        }

        [Fact]
        public void Login_WithRightPassword_ReturnsUserAndProjectKey_WrongPasswordOrNameFails()
        {
            var (manager, user, key) = ManagerWithUser("anna", "pässwort 1");

            var (found, decrypted) = manager.Authenticate("anna", Secure("pässwort 1"));
            Assert.Same(user, found);
            Assert.Equal(key, decrypted);

            Assert.Equal((null, null), manager.Authenticate("anna", Secure("pässwort 2")));
            Assert.Equal((null, null), manager.Authenticate("Anna", Secure("pässwort 1")));
            // the stored hash is salted: hashing the same password again gives another hash
            Assert.NotEqual(user.PasswordHash, UsersManager.HashPassword(Secure("pässwort 1")));
        }

        [Fact]
        public void UserFile_RoundTripsUsers_AndRejectsAnotherKeyOrChangedFile()
        {
            var (manager, user, _) = ManagerWithUser("carla", "x");
            manager.Users.Add(new User(Guid.NewGuid(), "system", new byte[0], new byte[0], ComponentManagerType.ResourceList));
            var fileKey = Enumerable.Range(100, 32).Select(x => (byte)x).ToArray();
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".simuser"));
            try
            {
                UserFileIO.Save(file, manager.Users, fileKey);
                var raw = File.ReadAllBytes(file.FullName);
                Assert.DoesNotContain("carla", System.Text.Encoding.UTF8.GetString(raw));
                Assert.DoesNotContain(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("carla")), System.Text.Encoding.ASCII.GetString(raw));

                var loaded = UserFileIO.Load(file, fileKey);
                Assert.Equal(2, loaded.Count);
                Assert.Equal(user.Id, loaded[0].Id);
                Assert.Equal("carla", loaded[0].Name);
                Assert.Equal(ComponentManagerType.Admin, loaded[0].Role);
                Assert.Equal(ComponentManagerType.ResourceList, loaded[1].Role);

                var reloaded = new UsersManager();
                loaded.ForEach(reloaded.Users.Add);
                Assert.NotNull(reloaded.Authenticate("carla", Secure("x")).Item1);

                var otherKey = (byte[])fileKey.Clone();
                otherKey[0] ^= 1;
                Assert.Throws<CryptographicException>(() => UserFileIO.Load(file, otherKey));

                var bytes = File.ReadAllBytes(file.FullName);
                bytes[20] ^= 1;
                File.WriteAllBytes(file.FullName, bytes);
                Assert.Throws<CryptographicException>(() => UserFileIO.Load(file, fileKey));
            }
            finally
            {
                file.Delete();
            }
        }
    }
}
