/*
 * Tests user accounts: the new-user, login and reset-password dialogs working against one
 * UsersManager, and the user file written by UserFileIO. The manager holds the encryption key and
 * the user list. The dialogs produce a password hash and the key encrypted with the password,
 * which the test copies onto User objects, and authentication recovers the key from them. Secure,
 * imported statically from ProjectTestData, turns the test strings into password arguments.
 */
using ComponentBuilder.ViewNEW.Users;
using ParameterStructure.Component;
using ParameterStructure.Users;
using System.Security.Cryptography;
using Xunit;
using static Tests.Project.ProjectTestData;

namespace Tests.Users
{
    public class UserTests
    {
        [Fact]
        public void NewUser_LogsInWithTheRightPasswordOnly_AndResetsIt()
        {
            var key = Enumerable.Range(1, 32).Select(x => (byte)x).ToArray();
            var manager = new UsersManager { EncryptionKey = key };

            // the user list adds the user that the new user dialog has validated
            var create = new NewUserDialogVM(manager) { Username = "anna", Role = ComponentManagerType.Guest };
            // A password and confirmation that differ fail validation and clear IsPasswordValid.
            Assert.False(create.Validate(Secure("pässwort 1"), Secure("pässwort 2")));
            Assert.False(create.IsPasswordValid);
            Assert.True(create.Validate(Secure("pässwort 1"), Secure("pässwort 1")));
            // Role is nullable on the dialog, hence Value; the hash and the encrypted key come
            // from the successful Validate.
            var anna = new User(Guid.NewGuid(), create.Username, create.PasswordHash, create.EncryptedEncryptionKey, create.Role.Value);
            manager.Users.Add(anna);
            // A second dialog for the same name fails even with matching passwords, because anna
            // is now in the list.
            Assert.False(new NewUserDialogVM(manager) { Username = "anna", Role = ComponentManagerType.Guest }.Validate(Secure("x"), Secure("x")));

            var login = new UserAuthenticationDialogVM(manager) { Username = "anna" };
            Assert.False(login.Authenticate(Secure("pässwort 2")));
            // A failed login leaves EncryptionKey null.
            Assert.Null(login.EncryptionKey);
            Assert.True(login.Authenticate(Secure("pässwort 1")));
            Assert.Same(anna, login.AuthenticatedUser);
            // The arrays are compared element by element: the key decrypted with the password
            // equals the manager's key.
            Assert.Equal(key, login.EncryptionKey);

            // a user who is no admin needs the old password to set a new one
            manager.CurrentUser = anna;
            var reset = new ResetPasswordDialogVM(anna, manager);
            // A wrong old password fails validation even when the new password and its
            // confirmation match.
            Assert.False(reset.Validate(Secure("falsch"), Secure("neu"), Secure("neu")));
            Assert.False(reset.IsOldPasswordValid);
            Assert.True(reset.Validate(Secure("pässwort 1"), Secure("neu"), Secure("neu")));
            // The test copies the results of the reset onto the user before it checks the login.
            anna.PasswordHash = reset.PasswordHash;
            anna.EncryptedEncryptionKey = reset.EncryptedEncryptionKey;
            Assert.False(login.Authenticate(Secure("pässwort 1")));
            Assert.True(login.Authenticate(Secure("neu")));
            // The key is encrypted again under the new password, so a login with it still yields
            // the same key.
            Assert.Equal(key, login.EncryptionKey);
        }

        [Fact]
        public void UserFile_RoundTripsUsers_AndRejectsAnotherKeyOrChangedFile()
        {
            var user = new User(Guid.NewGuid(), "carla", UsersManager.HashPassword(Secure("x")),
                UsersManager.EncryptEncryptionKey(new byte[32], Secure("x")), ComponentManagerType.Admin);
            // A second user with an empty hash and key shows that such entries also survive saving
            // and loading, roles included.
            var users = new List<User> { user, new User(Guid.NewGuid(), "system", new byte[0], new byte[0], ComponentManagerType.ResourceList) };
            var fileKey = Enumerable.Range(100, 32).Select(x => (byte)x).ToArray();
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".simuser"));
            try
            {
                UserFileIO.Save(file, users, fileKey);
                var raw = File.ReadAllBytes(file.FullName);
                // Neither the name in UTF-8 nor its Base64 form appears in the file, so it is
                // stored neither as plain text nor as plain Base64.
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
                // Loaded users still authenticate, so hash and encrypted key come back intact;
                // Item1 of the result is non-null on success.
                Assert.NotNull(reloaded.Authenticate("carla", Secure("x")).Item1);

                var otherKey = (byte[])fileKey.Clone();
                otherKey[0] ^= 1;
                // One flipped bit in the key makes loading throw a CryptographicException.
                Assert.Throws<CryptographicException>(() => UserFileIO.Load(file, otherKey));

                var bytes = File.ReadAllBytes(file.FullName);
                // Flipping one bit inside the file also makes loading throw, instead of returning
                // altered users.
                bytes[20] ^= 1;
                File.WriteAllBytes(file.FullName, bytes);
                Assert.Throws<CryptographicException>(() => UserFileIO.Load(file, fileKey));
            }
            finally
            {
                // The file has a random name in the temp folder and is deleted whatever the
                // outcome.
                file.Delete();
            }
        }
    }
}
