using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using ParameterStructure.Values;
using SIMULTAN.Project.ProjectUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SIMULTAN.Project.ManagedData
{
    /// <summary>
    /// The user file of a project (extension simuser), encrypted with the application's key (see <see cref="UserFileIO"/>).
    /// It is read to authenticate a user.
    /// </summary>
    public class ManagedUserFile : ManagedDataFile<UsersManager>
    {
        /// <summary>
        /// The key the file is encrypted with. Known after the file has been read or when the project was created.
        /// </summary>
        internal byte[] EncryptionKey { get; set; }

        public ManagedUserFile(ManagedFileCollection owner, FileInfo file, UsersManager dataManager)
            : base(owner, file, dataManager) { }

        /// <inheritdoc />
        internal override void Save()
        {
            if (this.EncryptionKey == null)
                throw new InvalidOperationException("The key of the user file is not known");
            try
            {
                UserFileIO.Save(this.File, this.DataManager.Users, this.EncryptionKey);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new ProjectIOException(this.File.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }
        }

        /// <inheritdoc />
        internal override void Load()
        {
            if (this.EncryptionKey == null)
                throw new InvalidOperationException("The key of the user file is not known");
            List<User> users;
            try
            {
                users = UserFileIO.Load(this.File, this.EncryptionKey);
            }
            catch (FileNotFoundException e)
            {
                throw new ProjectIOException(this.File.FullName, e.Message, ProjectErrCode.ERR_FILE_NOT_FOUND_ON_OPEN, false, e);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is CryptographicException)
            {
                throw new ProjectIOException(this.File.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }

            this.DataManager.Users.Clear();
            foreach (var user in users)
                this.DataManager.Users.Add(user);
        }
    }

    /// <summary>
    /// The component files of a project: all components and networks (extension codxf, read when the project is opened)
    /// and the public components (extension codxfp, read when it is loaded, before any user has logged in)
    /// </summary>
    public class ManagedComponentFile : ManagedDataFile<ComponentFactory>
    {
        /// <summary>
        /// The file with the public components
        /// </summary>
        public FileInfo PublicFile { get; internal set; }

        public ManagedComponentFile(ManagedFileCollection owner, FileInfo file, FileInfo publicFile, ComponentFactory dataManager)
            : base(owner, file, dataManager)
        {
            this.PublicFile = publicFile;
        }

        /// <inheritdoc />
        internal override void Save()
        {
            ComponentFileIO.Save(this.File, this.DataManager.ComponentRecord, this.DataManager.NetworkRecord, this.Owner.DataManagers.ExcelToolMappingManager);
            ComponentFileIO.Save(this.PublicFile, PublicComponents(this.DataManager), Enumerable.Empty<ParameterStructure.FlowNetworks.FlowNetwork>());
        }

        /// <inheritdoc />
        internal override void Load()
        {
            ComponentFileIO.LoadInto(this.File, this.DataManager, this.Owner.DataManagers.ValueManager.GetByID);
            this.RestoreAssets();
        }

        /// <summary>
        /// Reads the public components into the factory
        /// </summary>
        internal void LoadPublic()
        {
            if (this.PublicFile.Exists)
            {
                ComponentFileIO.LoadInto(this.PublicFile, this.DataManager, this.Owner.DataManagers.ValueManager.GetByID);
                this.RestoreAssets();
            }
        }

        /// <summary>
        /// Gives the components the assets (read with the resources) that name them
        /// </summary>
        private void RestoreAssets()
        {
            foreach (var asset in this.DataManager.GeneralAssetManager.Assets)
            {
                foreach (var id in asset.ReferencingComponentIds)
                {
                    var component = this.DataManager.GetByID(id);
                    if (component != null && !component.ReferencedAssets.Contains(asset))
                        component.ReferencedAssets.Add(asset);
                }
            }
        }

        /// <summary>
        /// The top-level components that are visible to other projects
        /// </summary>
        internal static IEnumerable<Component> PublicComponents(ComponentFactory factory)
        {
            return factory.ComponentRecord.Where(x => x != null && x.Visibility == ComponentVisibility.Public);
        }
    }

    /// <summary>
    /// The value field files of a project: all value fields (extension mvdxf, read when the project is opened) and the
    /// value fields of the public components (extension mvdxfp, read when it is loaded)
    /// </summary>
    public class ManagedMultiValueFile : ManagedDataFile<MultiValueFactory>
    {
        /// <summary>
        /// The file with the value fields of the public components
        /// </summary>
        public FileInfo PublicFile { get; internal set; }

        /// <summary>
        /// Creates the managed value field file
        /// </summary>
        public ManagedMultiValueFile(ManagedFileCollection owner, FileInfo file, FileInfo publicFile, MultiValueFactory dataManager)
            : base(owner, file, dataManager)
        {
            this.PublicFile = publicFile;
        }

        /// <inheritdoc />
        internal override void Save()
        {
            ValueFieldFileIO.Save(this.File, this.DataManager.ValueRecord);

            var used = MultiValueFactory.GetUsedValueFields(ManagedComponentFile.PublicComponents(this.Owner.DataManagers.ComponentAndNetworkManager));
            ValueFieldFileIO.Save(this.PublicFile, this.DataManager.ValueRecord.Where(x => used.Contains(x)));
        }

        /// <inheritdoc />
        internal override void Load()
        {
            ValueFieldFileIO.LoadInto(this.File, this.DataManager);
        }

        /// <summary>
        /// Reads the value fields of the public components into the factory
        /// </summary>
        internal void LoadPublic()
        {
            if (this.PublicFile.Exists)
                ValueFieldFileIO.LoadInto(this.PublicFile, this.DataManager);
        }
    }

    /// <summary>
    /// The Excel tool file of a project (extension etdxf), read when the project is opened
    /// </summary>
    public class ManagedExcelToolFile : ManagedDataFile<ExcelToolFactory>
    {
        public ManagedExcelToolFile(ManagedFileCollection owner, FileInfo file, ExcelToolFactory dataManager)
            : base(owner, file, dataManager) { }

        /// <inheritdoc />
        internal override void Save()
        {
            try
            {
                System.IO.File.WriteAllText(this.File.FullName, this.DataManager.Export().ToString(), new UTF8Encoding(false));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new ProjectIOException(this.File.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }
        }

        /// <inheritdoc />
        internal override void Load()
        {
            if (!this.File.Exists)
                throw new ProjectIOException(this.File.FullName, "The file does not exist", ProjectErrCode.ERR_FILE_NOT_FOUND_ON_OPEN, false, null);
            try
            {
                this.DataManager.Import(System.IO.File.ReadAllText(this.File.FullName, Encoding.UTF8));
                this.DataManager.RestoreDependencies(this.Owner.DataManagers.ComponentAndNetworkManager);
                ComponentFileIO.RestoreExcelMappings(this.Owner.DataManagers.ComponentAndNetworkManager, this.DataManager);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException)
            {
                throw new ProjectIOException(this.File.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }
        }
    }

    /// <summary>
    /// The parameter library file of a project (extension padxf), read when the project is opened
    /// </summary>
    public class ManagedParameterLibraryFile : ManagedDataFile<ParameterFactory>
    {
        public ManagedParameterLibraryFile(ManagedFileCollection owner, FileInfo file, ParameterFactory dataManager)
            : base(owner, file, dataManager) { }

        /// <inheritdoc />
        internal override void Save()
        {
            ComponentFileIO.SaveParameters(this.File, this.DataManager.ParameterRecord);
        }

        /// <inheritdoc />
        internal override void Load()
        {
            foreach (var parameter in ComponentFileIO.LoadParameters(this.File, this.Owner.DataManagers.ValueManager.GetByID))
                this.DataManager.ParameterRecord.Add(parameter);
        }
    }
}
