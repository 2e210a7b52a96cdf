using ParameterStructure.Component;
using SIMULTAN.Util;
using System;

namespace ParameterStructure.Users
{
    /// <summary>
    /// A user of a project: name, role, the salted hash of the password and the project's encryption key encrypted with
    /// the user's password (see <see cref="UsersManager"/>)
    /// </summary>
    public class User : PropertyChangedBase
    {
        /// <summary>
        /// The id of the user
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// The login name
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }
        private string name;

        /// <summary>
        /// The role of the user. Access to components and resources is granted per role.
        /// </summary>
        public ComponentManagerType Role
        {
            get { return this.role; }
            set { this.SetProperty(ref this.role, value); }
        }
        private ComponentManagerType role;

        /// <summary>
        /// The salted password hash created by <see cref="UsersManager.HashPassword(System.Security.SecureString)"/>
        /// </summary>
        public byte[] PasswordHash
        {
            get { return this.passwordHash; }
            set
            {
                this.passwordHash = value;
                this.NotifyPropertyChanged(nameof(PasswordHash));
            }
        }
        private byte[] passwordHash;

        /// <summary>
        /// The project's encryption key, encrypted with the user's password by
        /// <see cref="UsersManager.EncryptEncryptionKey(byte[], System.Security.SecureString)"/>
        /// </summary>
        public byte[] EncryptedEncryptionKey
        {
            get { return this.encryptedEncryptionKey; }
            set
            {
                this.encryptedEncryptionKey = value;
                this.NotifyPropertyChanged(nameof(EncryptedEncryptionKey));
            }
        }
        private byte[] encryptedEncryptionKey;

        /// <summary>
        /// Creates a new user
        /// </summary>
        /// <param name="name">The login name</param>
        /// <param name="passwordHash">The salted password hash</param>
        /// <param name="encryptedEncryptionKey">The project's encryption key encrypted with the user's password</param>
        public User(Guid id, string name, byte[] passwordHash, byte[] encryptedEncryptionKey, ComponentManagerType role)
        {
            this.Id = id;
            this.name = name;
            this.passwordHash = passwordHash;
            this.encryptedEncryptionKey = encryptedEncryptionKey;
            this.role = role;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return string.Format("{0} ({1})", this.name, this.role);
        }
    }
}
