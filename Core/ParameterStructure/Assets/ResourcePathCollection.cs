using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace ParameterStructure.Assets
{
    /// <summary>
    /// Handles an attempt to add an item that a collection does not accept
    /// </summary>
    /// <param name="sender">The collection</param>
    /// <param name="index">The index the item would have been added at</param>
    /// <param name="item">The refused item</param>
    public delegate void InadmissibleItemEventHandler(object sender, int index, string item);

    /// <summary>
    /// The link folders of an <see cref="AssetManager"/>: full folder paths under which linked resources are looked up.
    /// A folder is refused (and <see cref="AttemptedToAddInadmissible"/> raised instead of adding it) when it is already
    /// in the list, lies inside a folder of the list, or lies inside the working directory of the project.
    /// The collection only raises Add and Remove notifications.
    /// </summary>
    public class ResourcePathCollection : IReadOnlyList<string>, INotifyCollectionChanged
    {
        private readonly List<string> paths = new List<string>();
        private readonly AssetManager owner;

        /// <summary>
        /// Raised for every added or removed folder
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raised instead of adding a refused folder
        /// </summary>
        public event InadmissibleItemEventHandler AttemptedToAddInadmissible;

        internal ResourcePathCollection(AssetManager owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The number of folders
        /// </summary>
        public int Count => this.paths.Count;

        /// <summary>
        /// The folder at the given index
        /// </summary>
        /// <returns>The full folder path</returns>
        public string this[int index] => this.paths[index];

        /// <summary>
        /// Adds a folder, unless it is refused (see the class description)
        /// </summary>
        /// <param name="path">The folder path; it is stored as a full path</param>
        /// <returns>True when the folder was added</returns>
        public bool Add(string path)
        {
            string full = null;
            if (!string.IsNullOrWhiteSpace(path))
            {
                try
                {
                    full = Normalize(path);
                }
                catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException)
                {
                    full = null;
                }
            }

            if (full == null || !this.IsAdmissible(full))
            {
                this.AttemptedToAddInadmissible?.Invoke(this, this.paths.Count, path);
                return false;
            }

            this.paths.Add(full);
            this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, full, this.paths.Count - 1));
            this.owner.OnLinkFoldersChanged();
            return true;
        }

        /// <summary>
        /// Removes a folder
        /// </summary>
        /// <param name="path">The folder path (compared without case)</param>
        /// <returns>True when the folder was in the list</returns>
        public bool Remove(string path)
        {
            if (path == null)
                return false;
            int index = this.IndexOf(path);
            if (index < 0)
                return false;

            var removed = this.paths[index];
            this.paths.RemoveAt(index);
            this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed, index));
            this.owner.OnLinkFoldersChanged();
            return true;
        }

        /// <summary>
        /// Returns the index of a folder
        /// </summary>
        /// <param name="path">The folder path (compared without case)</param>
        /// <returns>The index, or -1</returns>
        public int IndexOf(string path)
        {
            string full;
            try
            {
                full = Normalize(path);
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException)
            {
                return -1;
            }
            return this.paths.FindIndex(x => string.Equals(x, full, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Returns the first folder of the list that contains the given path (or is equal to it)
        /// </summary>
        /// <param name="path">A full file or folder path</param>
        /// <returns>The link folder, or null</returns>
        public string FindContainingFolder(string path)
        {
            var full = Normalize(path);
            return this.paths.FirstOrDefault(x => AssetManager.IsSameOrInside(full, x));
        }

        /// <inheritdoc />
        public IEnumerator<string> GetEnumerator()
        {
            return this.paths.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private bool IsAdmissible(string full)
        {
            if (this.paths.Any(x => AssetManager.IsSameOrInside(full, x)))
                return false;
            var working = this.owner.WorkingDirectory;
            if (working != null && AssetManager.IsSameOrInside(full, Normalize(working.FullName)))
                return false;
            return true;
        }

        internal static string Normalize(string path)
        {
            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// True when both paths are known (not <see cref="ResourceEntry.UnknownPath"/>) and lead to the same file or folder
        /// (compared without case)
        /// </summary>
        internal static bool SamePath(string a, string b)
        {
            if (a == ResourceEntry.UnknownPath || b == ResourceEntry.UnknownPath)
                return false;
            return string.Equals(Normalize(a), Normalize(b), StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
