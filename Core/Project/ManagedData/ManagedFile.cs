using System;
using System.IO;

namespace SIMULTAN.Project.ManagedData
{
    /// <summary>
    /// A file of a project that the project itself manages, as opposed to the resource files the user adds.
    /// Each managed file belongs to a data manager (<see cref="ManagedFile{T}.DataManager"/>) whose data it holds.
    /// </summary>
    public abstract class ManagedFile
    {
        /// <summary>
        /// The file (in the folder the project is unpacked to, or a resource file of the project)
        /// </summary>
        public FileInfo File { get; internal set; }

        /// <summary>
        /// The collection of managed files this file belongs to
        /// </summary>
        public ManagedFileCollection Owner { get; }

        /// <summary>
        /// Creates a managed file
        /// </summary>
        /// <param name="owner">The collection this file belongs to</param>
        protected ManagedFile(ManagedFileCollection owner, FileInfo file)
        {
            this.Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            this.File = file ?? throw new ArgumentNullException(nameof(file));
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.GetType().Name + ": " + this.File.FullName;
        }
    }

    /// <summary>
    /// A managed file whose content belongs to a data manager of type <typeparamref name="T"/>
    /// </summary>
    public abstract class ManagedFile<T> : ManagedFile where T : class
    {
        /// <summary>
        /// The data manager that holds the content of the file
        /// </summary>
        public T DataManager { get; }

        /// <summary>
        /// Creates a managed file
        /// </summary>
        /// <param name="owner">The collection this file belongs to</param>
        /// <param name="dataManager">The data manager that holds the content of the file</param>
        protected ManagedFile(ManagedFileCollection owner, FileInfo file, T dataManager) : base(owner, file)
        {
            this.DataManager = dataManager ?? throw new ArgumentNullException(nameof(dataManager));
        }
    }

    /// <summary>
    /// A managed file that the project writes itself when it is saved and reads when it is loaded or opened
    /// </summary>
    public abstract class ManagedDataFile<T> : ManagedFile<T>, IManagedDataFile where T : class
    {
        protected ManagedDataFile(ManagedFileCollection owner, FileInfo file, T dataManager) : base(owner, file, dataManager) { }

        /// <summary>
        /// Writes the data of the manager into <see cref="ManagedFile.File"/>
        /// </summary>
        internal abstract void Save();

        /// <summary>
        /// Reads <see cref="ManagedFile.File"/> into the data manager
        /// </summary>
        internal abstract void Load();

        void IManagedDataFile.Save() { this.Save(); }
    }

    /// <summary>
    /// The managed files a project writes itself
    /// </summary>
    internal interface IManagedDataFile
    {
        /// <summary>
        /// The file
        /// </summary>
        FileInfo File { get; }

        /// <summary>
        /// Writes the data of the manager into the file
        /// </summary>
        void Save();
    }
}
