using ParameterStructure.Assets;
using SIMULTAN;
using SIMULTAN.Project;
using SIMULTAN.UI.Services;
using SIMULTAN.Util.Files;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ComponentBuilder.ViewNEW.ProjectExplorer
{
    /// <summary>
    /// Contains methods for interacting with project assets from the Assets tool window
    /// </summary>
    public static class Interactions
    {

        /// <summary>
        /// Links the file at _file_path into _target without opening a file dialog. Location errors
        /// are checked in a fixed order: InOutputFolder ends the call, and NotUnderLinkedFolder
        /// offers to add a link folder first. Only a result of None lets the link go ahead.
        /// </summary>
        internal static void TryDropLinkedResourceAndPath(IServicesProvider _services, Project.HierarchicalProject _project, DirectoryInfo _target, string _file_path, bool _allow_duplicates = false)
        {
            var file = new FileInfo(_file_path);

            // Validity is a flag set, so one path can carry several errors at once. Each branch
            // below tests a single flag with HasFlag.
            var validity = _project.CanLinkAsResource(file);

            // This test comes before the NotUnderLinkedFolder test, so a path with both flags is
            // refused outright and the user is never offered a link folder.
            if (validity.HasFlag(ResourceLocationError.InOutputFolder))
            {
                // The paths is inside a fundamentally wrong part of the project and therefore outside access to it should be denied.
                _services.GetService<IMessageService>()?.ShowMessage(string.Format(
                    Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN,
                    ResourceLocationErrorUtils.Translation_ResourceCentric[ResourceLocationError.InOutputFolder]),
                    MessageBoxButton.OK, MessageBoxResult.OK,
                    Lang.CM_WARNING, MessageType.Warning);
                return;
            }
           
            // Answering Yes means "add a link folder that covers this file". Answering No, or
            // closing the dialog without a Yes, returns only when the result is No.
            if (validity.HasFlag(ResourceLocationError.NotUnderLinkedFolder))
            {
                // The pats IS inside the project directory, but it is not a linked resource

                var result = _services.GetService<IMessageService>()?.ShowMessage(string.Format(
                    Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN,
                    ResourceLocationErrorUtils.Translation_ResourceCentric[ResourceLocationError.NotUnderLinkedFolder]),
                    MessageBoxButton.YesNo, MessageBoxResult.Yes,
                    Lang.CM_WARNING, MessageType.Warning);

                if (result == MessageBoxResult.No)
                    return;

                // Item1 is null when the folder picker was cancelled or the service is missing.
                // Item2 holds InOutputFolder when the asset manager did not take the folder.
                var link_directory_and_validity = TryAddLinkFolder(_services, _project);

                if (link_directory_and_validity.Item1 == null)
                {
                    // An error occured when selecting the folder or the user cancelled.
                    return;
                }

                // There is no retry here, unlike the dialog-driven variants. One refused folder
                // ends the whole drop.
                if (link_directory_and_validity.Item2.HasFlag(ResourceLocationError.InOutputFolder))
                {
                    // The folder is inside a previously know folder, which is likely
                    _services.GetService<IMessageService>()?.ShowMessage(string.Format(
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN,
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_RESOURCE_FOLDER_ERR + Environment.NewLine +  Lang.CM_ADD_LINKED_RESOURCE_DIALOG_TITILE),
                        MessageBoxButton.OK, MessageBoxResult.OK, 
                        Lang.CM_WARNING, MessageType.Warning);
                    return;
                }

                // Since the folder location has possibly been edited by this, we have to re-determine the error status.
                validity = _project.CanLinkAsResource(file);
            }

            // The first link attempt uses the caller's _allow_duplicates. Item2 being true is
            // treated as a name clash in _target, and the user is then asked whether to link
            // anyway. Any other validity, including a leftover NotUnderLinkedFolder after the
            // recheck, links nothing and shows no message.
            if (validity == ResourceLocationError.None && _project.LinkResourceFile(file, _target, _allow_duplicates).Item2)
            {
                var response = _services.GetService<IMessageService>()?.ShowMessage(string.Format(Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN, Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_DUPLICATE_LINKED),
                    MessageBoxButton.OKCancel, MessageBoxResult.OK,
                    Lang.CM_WARNING, MessageType.Warning);
                // The second call passes true, so the clash is accepted instead of reported again.
                if (response == MessageBoxResult.OK)
                {
                    // Project as already a file with the same name in the destination folder, but the user have given the okay to proceed anways.
                    _project.LinkResourceFile(file, _target, true);
                }
            }
        }

        /// <summary>
        /// Works like TryDropLinkedResourceAndPath, but the file comes from a file dialog, and some
        /// refusals let the user pick again. OK in a warning repeats the loop, while Cancel, No or
        /// a failed dialog leaves final_path null so nothing is linked.
        /// </summary>
        internal static void TryAddLinkedResourceAndPath(IServicesProvider _services, Project.HierarchicalProject _project, DirectoryInfo _target, bool _allow_duplicates)
        {
            bool retry = true;

            FileInfo final_path = null;
            
            while (retry)
            {
                // A null file here also carries UnknownErr, so the null test is enough to stop.
                var selected_file_and_validity = TryChooseLinkedFile(_services, _project);

                if (selected_file_and_validity.Item1 == null)
                {
                    // The selection went wrong, such as the user navigating elsewhere.
                    retry = false;
                    break;
                }               

                if (selected_file_and_validity.Item2.HasFlag(ResourceLocationError.InOutputFolder))
                {
                    // The paths is inside a fundamentally wrong part of the project and therefore outside access to it should be denied.
                    var response = _services.GetService<IMessageService>()?.ShowMessage(string.Format(
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN,
                        ResourceLocationErrorUtils.Translation_ResourceCentric[ResourceLocationError.InOutputFolder]),
                        MessageBoxButton.OKCancel, MessageBoxResult.OK,
                        Lang.CM_WARNING, MessageType.Warning);

                    if (response == MessageBoxResult.OK)
                    {
                        retry = true;
                        // A new iteration opens the file dialog again. The rejected file is not
                        // kept.
                        continue;
                    }
                    else
                    {
                        retry = false;
                        break;
                    }
                }

                if (selected_file_and_validity.Item2.HasFlag(ResourceLocationError.NotUnderLinkedFolder))
                {
                    // The pats IS inside the project directory, but it's not covered by any link directory

                    var result = _services.GetService<IMessageService>()?.ShowMessage(string.Format(
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN,
                        ResourceLocationErrorUtils.Translation_ResourceCentric[ResourceLocationError.NotUnderLinkedFolder]),
                        MessageBoxButton.YesNo, MessageBoxResult.Yes,
                        Lang.CM_WARNING, MessageType.Warning);
                    if (result == MessageBoxResult.No)
                    {
                        retry = false;
                        break;
                    }

                    // After a folder is added, the selected file is checked again; a file it
                    // does not cover is skipped.
                    var link_directory_and_validity = TryAddLinkFolder(_services, _project);


                    if (link_directory_and_validity.Item1 == null)
                    {
                        // An error occured when selecting the folder or the user cancelled.
                        retry = false;
                        break;
                    }

                    if (link_directory_and_validity.Item2.HasFlag(ResourceLocationError.InOutputFolder))
                    {
                        // The foilder is inside a previously know folder, which is likely
                        var response = _services.GetService<IMessageService>()?.ShowMessage(string.Format(
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN,
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_RESOURCE_FOLDER_ERR + Environment.NewLine + Lang.CM_ADD_LINKED_RESOURCE_DIALOG_TITILE),
                        MessageBoxButton.OKCancel, MessageBoxResult.OK,
                        Lang.CM_WARNING, MessageType.Warning);

                        if (response == MessageBoxResult.Cancel)
                        {
                            retry = false;
                            break;
                        }
                        else
                        {
                            retry = true;
                            // OK only restarts from the file dialog. The refused folder stays out
                            // of the link paths.
                            continue;
                        }
                    }
                    if (_project.CanLinkAsResource(selected_file_and_validity.Item1) != ResourceLocationError.None)
                        break;
                }

                // Success
                final_path = selected_file_and_validity.Item1;
                // Setting retry to false ends the loop after this pass, and final_path is the only
                // signal that a file was accepted.
                retry = false;
            }

            // Runs only when a file was accepted. The duplicate prompt follows the same pattern as
            // in the drop path.
            if (final_path != null && _project.LinkResourceFile(final_path, _target, _allow_duplicates).Item2)
            {
                // Project as already a file with the same name in the destination folder, but the user have given the okay to proceed anways.
                var response = _services.GetService<IMessageService>()?.ShowMessage(string.Format(Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN, Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_DUPLICATE_LINKED),
                    MessageBoxButton.OKCancel, MessageBoxResult.OK,
                    Lang.CM_WARNING, MessageType.Warning);
                if (response == MessageBoxResult.OK)
                {
                    _project.LinkResourceFile(final_path, _target, true);
                }
            }
        }

        /// <summary>
        /// Opens the file dialog and classifies the choice. A cancelled dialog or a missing
        /// IOpenFileService gives (null, UnknownErr), so callers can test either part.
        /// </summary>
        private static (FileInfo, ResourceLocationError) TryChooseLinkedFile(IServicesProvider _services, Project.HierarchicalProject _project)
        {
            // Select the file
            var selected_file = _services.GetService<IOpenFileService>()?.OpenFile(
                Lang.CM_ADD_LINKED_RESOURCE_DIALOG_TITILE, Lang.SIM_FILTER_ALL_FILES);

            var validity = ResourceLocationError.None;
            if (selected_file != null)
            {
                validity = _project.CanLinkAsResource(selected_file);
            }
            else
            {
                // UnknownErr is set only here and in the folder helpers. It marks "no selection"
                // rather than a bad location.
                validity |= ResourceLocationError.UnknownErr;
            }

            return (selected_file, validity);
        }

        /// <summary>
        /// Lets the user pick a folder and registers it as a link folder in the asset manager. The
        /// folder is added straight away, before any caller uses it, so it stays registered even if
        /// the caller stops later.
        /// </summary>
        private static (DirectoryInfo, ResourceLocationError) TryAddLinkFolder(IServicesProvider _services, Project.HierarchicalProject _project)
        {
            var asset_mgr = _project.AllProjectDataManagers.AssetManager;

            // Select the whole folder
            DirectoryInfo chosen_directory = _services.GetService<ISelectFolderService>()?.SelectFolder(Lang.CM_ASSETDIR_SELECTFOLDER_TITLE, null);
            var validity = ResourceLocationError.None;
            if (chosen_directory != null && chosen_directory.Exists)
            {
                // The count taken before adding is the only way to tell whether Add accepted the
                // path. Add gives no result here.
                var collection_length = asset_mgr.PathsToResourceFiles.Count();
                asset_mgr.PathsToResourceFiles.Add(chosen_directory.FullName);
                // An unchanged count means the collection refused the folder. That refusal is
                // reported as InOutputFolder, so callers show the resource-folder warning. For
                // example, 3 paths before and 3 after counts as refused, while 3 and 4 counts as
                // accepted.
                if (asset_mgr.PathsToResourceFiles.Count == collection_length)
                {
                    // The path did not have to be added, since a subset is already a known linked directory. Bad!
                    validity |= ResourceLocationError.InOutputFolder;
                }
            }
            else
            {
                // A null folder and a folder that does not exist both give UnknownErr. The
                // returned directory may still be non-null in the second case.
                validity |= ResourceLocationError.UnknownErr;
            }

            return (chosen_directory, validity);
        }


        /// <summary>
        /// Lets the user pick a new file for an existing linked entry. The checks run in this
        /// order: extension, InOutputFolder, NotUnderLinkedFolder.
        /// </summary>
        internal static void TryReplaceLinkedResourceAndPath(LinkedResourceFileEntry _resource, IServicesProvider _services, Project.HierarchicalProject _project, bool _allow_duplicates = false)
        {
            bool retry = true;

            FileInfo final_path = null;
            while (retry)
            {
                var selected_file_and_validity = TryChooseLinkedFile(_services, _project);
                if (selected_file_and_validity.Item1 == null)
                {
                    // The selection went wrong, such as user's navigating elsewhere.
                    retry = false;
                    break;
                }

                // Old extension must match
                if (_project.AllProjectDataManagers.AssetManager.GetFileExtension(_resource.Key, true) != selected_file_and_validity.Item1.Extension)
                {
                    var response = _services.GetService<IMessageService>()?.ShowMessage(string.Format(
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN,
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_MISMATCH_EXT),
                        MessageBoxButton.OKCancel, MessageBoxResult.OK,
                        Lang.CM_WARNING, MessageType.Warning);

                    if (response == MessageBoxResult.OK)
                    {
                        retry = true;
                        continue;
                    }
                    else
                    {
                        retry = false;
                        break;
                    }
                }

                if (selected_file_and_validity.Item2.HasFlag(ResourceLocationError.InOutputFolder))
                {
                    // The paths is inside a fundamentally wrong part of the project and therefore outside access to it should be denied.
                    var response = _services.GetService<IMessageService>()?.ShowMessage(string.Format(
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN,
                        ResourceLocationErrorUtils.Translation_ResourceCentric[ResourceLocationError.InOutputFolder]),
                        MessageBoxButton.OKCancel, MessageBoxResult.OK,
                        Lang.CM_WARNING, MessageType.Warning);

                    if (response == MessageBoxResult.OK)
                    {
                        retry = true;
                        continue;
                    }
                    else
                    {
                        retry = false;
                        break;
                    }
                }

                if (selected_file_and_validity.Item2.HasFlag(ResourceLocationError.NotUnderLinkedFolder))
                {
                    // The pats IS inside the project directory, but it's not covered by any link directory
                    var result = _services.GetService<IMessageService>()?.ShowMessage(string.Format(
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN,
                        ResourceLocationErrorUtils.Translation_ResourceCentric[ResourceLocationError.NotUnderLinkedFolder]),
                        MessageBoxButton.YesNo, MessageBoxResult.Yes,
                        Lang.CM_WARNING, MessageType.Warning);
                    if (result == MessageBoxResult.No)
                    {
                        retry = false;
                        break;
                    }

                    var link_directory_and_validity = TryAddLinkFolder(_services, _project);

                    if (link_directory_and_validity.Item1 == null)
                    {
                        // An error occured when selecting the folder or the user cancelled.
                        retry = false;
                        break;
                    }

                    if (link_directory_and_validity.Item2.HasFlag(ResourceLocationError.InOutputFolder))
                    {
                        // The foilder is inside a previously know folder, which is likely
                        var response = _services.GetService<IMessageService>()?.ShowMessage(string.Format(
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN,
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_RESOURCE_FOLDER_ERR + Environment.NewLine + Lang.CM_ADD_LINKED_RESOURCE_DIALOG_TITILE),
                        MessageBoxButton.OKCancel, MessageBoxResult.OK,
                        Lang.CM_WARNING, MessageType.Warning);
                        if (response == MessageBoxResult.Cancel)
                        {
                            retry = false;
                            break;
                        }
                        else
                        {
                            retry = true;
                            continue;
                        }
                    }
                    // A file the added link folder does not cover is skipped
                    if (_project.CanLinkAsResource(selected_file_and_validity.Item1) != ResourceLocationError.None)
                        break;
                }

                // Success
                final_path = selected_file_and_validity.Item1;
                retry = false;
            }

            // A true result from ReplaceLinkedResource is treated like the duplicate flag of
            // LinkResourceFile. Confirming repeats the replace with duplicates allowed.
            if (final_path != null && _project.ReplaceLinkedResource(_resource, final_path, _allow_duplicates))
            {
                var response = _services.GetService<IMessageService>()?.ShowMessage(string.Format(Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN, Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_DUPLICATE_LINKED),
                    MessageBoxButton.OKCancel, MessageBoxResult.OK,
                    Lang.CM_WARNING, MessageType.Warning);
                if (response == MessageBoxResult.OK)
                {
                    _project.ReplaceLinkedResource(_resource, final_path, true);
                }
            }
        }

        /// <summary>
        /// Turns a linked entry into a contained one. Both the file and its destination folder must
        /// exist, otherwise this throws before anything changes.
        /// </summary>
        internal static void TryMakeContained(IServicesProvider _services, Project.HierarchicalProject _project, LinkedResourceFileEntry _resource, bool _allow_duplicates = false)
        {
            var file = new FileInfo(_resource.CurrentFullPath);
            if (!file.Exists)
                throw new ArgumentException("The linked file does not exist!");

            // A top-level entry, one with no Parent, belongs in the project unpack folder.
            // Otherwise it belongs in its parent folder's current path.
            var target = _resource.Parent == null ?
                    _project.ProjectUnpackFolder :
                    new DirectoryInfo(_resource.Parent.CurrentFullPath);

            if (!target.Exists)
                throw new Exception("The taget folder cannot be located. Something went very wrong here!");

            _project.LinkedToContained(_resource);
        }

        /// <summary>
        /// Turns a contained file into a linked one in a folder the user picks. The folder must lie
        /// under a link folder, or become one through TryAddLinkFolder. Any cancel leaves target
        /// null, and the file stays contained.
        /// </summary>
        internal static void TryMakeLinked(IServicesProvider _services, Project.HierarchicalProject _project, ContainedResourceFileEntry _resource)
        {
            var file = new FileInfo(_resource.CurrentFullPath);
            if (!file.Exists)
                throw new ArgumentException("The contained file does not exist!");


            DirectoryInfo target = null;

            bool retry = true;
            while (retry)
            {
                // This asks for the destination folder, not a file. Its checks come from
                // ChooseTargetLinkFolder, not CanLinkAsResource.
                var selected_directory_and_validity = ChooseTargetLinkFolder(_services, _project);

                // A non-existing folder comes back non-null but with UnknownErr, which is why both
                // parts are tested.
                if (selected_directory_and_validity.Item1 == null ||
                    selected_directory_and_validity.Item2.HasFlag(ResourceLocationError.UnknownErr))
                {
                    // The selection went wrong, such as the user navigating elsewhere. We can cancel here too.
                    retry = false;
                    break;
                }

                // The happy pass
                if (selected_directory_and_validity.Item2 == ResourceLocationError.None)
                {
                    target = selected_directory_and_validity.Item1;
                    retry = false;
                    // With retry set to false, this continue ends the loop, and target is already
                    // set.
                    continue;
                }

                if (selected_directory_and_validity.Item2.HasFlag(ResourceLocationError.InOutputFolder))
                {
                    // The paths is inside a fundamentally wrong part of the project and therefore outside access to it should be denied.
                    var response = _services.GetService<IMessageService>()?.ShowMessage(string.Format(
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN,
                        ResourceLocationErrorUtils.Translation_FolderCentric[ResourceLocationError.InOutputFolder]),
                        MessageBoxButton.OKCancel, MessageBoxResult.OK,
                        Lang.CM_WARNING, MessageType.Warning);

                    if (response == MessageBoxResult.OK)
                    {
                        retry = true;
                        continue;
                    }
                    else
                    {
                        retry = false;
                        break;
                    }
                }

                if (selected_directory_and_validity.Item2.HasFlag(ResourceLocationError.NotUnderLinkedFolder))
                {
                    // The pats IS inside the project directory, but it's not covered by any link directory
                    var result = _services.GetService<IMessageService>()?.ShowMessage(string.Format(
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN,
                        ResourceLocationErrorUtils.Translation_ResourceCentric[ResourceLocationError.NotUnderLinkedFolder]),
                        MessageBoxButton.YesNo, MessageBoxResult.Yes,
                        Lang.CM_WARNING, MessageType.Warning);
                    if (result == MessageBoxResult.No)
                    {
                        retry = false;
                        break;
                    }

                    // The link folder added here can differ from the selected target, so the
                    // target is checked again below.
                    var link_directory_and_validity = TryAddLinkFolder(_services, _project);

                    if (link_directory_and_validity.Item1 == null)
                    {
                        // An error occured when selecting the folder or the user cancelled.
                        retry = false;
                        break;
                    }

                    if (link_directory_and_validity.Item2.HasFlag(ResourceLocationError.InOutputFolder))
                    {
                        // The foilder is inside a previously know folder, which is likely
                        var response = _services.GetService<IMessageService>()?.ShowMessage(string.Format(
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_WARN,
                        Lang.CM_PROJECTEXPLORER_RESOURCE_ERR_RESOURCE_FOLDER_ERR + Environment.NewLine + Lang.CM_ASSETDIR_SELECTFOLDER_TITLE),
                        MessageBoxButton.OKCancel, MessageBoxResult.OK,
                        Lang.CM_WARNING, MessageType.Warning);

                        if (response == MessageBoxResult.Cancel)
                        {
                            retry = false;
                            break;
                        }
                        else
                        {// Recheck the main selection
                            // A new iteration asks for the destination folder again.
                            retry = true;
                            continue;
                        }
                    }
                    else if (_project.CanLinkAsResource(new FileInfo(Path.Combine(selected_directory_and_validity.Item1.FullName, file.Name))) != ResourceLocationError.None)
                        break;
                    else
                    {
                        // All good, move on.
                        target = selected_directory_and_validity.Item1;
                        retry = false;
                                              
                    }
                }
            }

            // Save if everything is okay
            if (target != null)
            {
                _project.ContainedToLinked(_resource, target);
            }
           
        }

        /// <summary>
        /// Classifies a destination folder. It returns None when the folder equals, or lies under,
        /// an existing link folder, and InOutputFolder when it equals, or lies under, the project
        /// unpack folder. Everything else gets NotUnderLinkedFolder, and a missing or non-existing
        /// folder gets UnknownErr.
        /// </summary>
        private static ValueTuple<DirectoryInfo, ResourceLocationError> ChooseTargetLinkFolder(IServicesProvider _services, Project.HierarchicalProject _project)
        {
            var asset_mgr = _project.AllProjectDataManagers.AssetManager;

            // Select the whole folder
            DirectoryInfo chosen_directory = _services.GetService<ISelectFolderService>()?.SelectFolder(Lang.CM_ASSETDIR_SELECTFOLDER_TITLE, null);
            var validity = ResourceLocationError.None;
            if (chosen_directory != null && chosen_directory.Exists)
            {
                // The unpack-folder test comes before the link folders, so it also holds when no
                // link folder is registered. This comparison is case-sensitive, while the link
                // comparison below ignores case.
                if (string.Equals(_project.ProjectUnpackFolder.FullName,  chosen_directory.FullName) ||
                    FileSystemNavigation.IsSubdirectoryOf(_project.ProjectUnpackFolder.FullName, chosen_directory.FullName, true))
                {
                    validity |= ResourceLocationError.InOutputFolder;
                    return (chosen_directory, validity);
                }

                // The list is walked in order, so the first matching existing link folder decides.
                // Link paths that no longer exist on disk are skipped.
                foreach (string link in asset_mgr.PathsToResourceFiles)
                {
                    if (Directory.Exists(link))
                    {
                        if (string.Equals(link, chosen_directory.FullName, StringComparison.InvariantCultureIgnoreCase) ||
                        FileSystemNavigation.IsSubdirectoryOf(link, chosen_directory.FullName, true))
                        {
                            // The third argument of IsSubdirectoryOf is true in both calls,
                            // and an exact match is checked separately, so the folder itself
                            // and anything below it both count.
                            return (chosen_directory, validity); //Ok!
                        }
                    }
                }
                // We never properly confirmed that it IS in a known folder...
                validity |= ResourceLocationError.NotUnderLinkedFolder;
                return (chosen_directory, validity);
            }
            else
            {
                validity |= ResourceLocationError.UnknownErr;
            }

            return (chosen_directory, validity);
        }
    }
}
