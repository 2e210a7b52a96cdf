using ParameterStructure.Assets;
using ParameterStructure.Component;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.Project.ProjectLoaders;
using SIMULTAN.Project.ProjectUtils;
using SIMULTAN.Util.Exceptions;
using SIMULTAN.Util.Project;
using Xunit;

namespace Tests.Project
{
    public class ProjectUtilsTests
    {
        [Fact]
        public void CreateUniqueFileCopyPath_KeepsAFreeName_NumbersATakenOne()
        {
            using (var t = new ProjectTestData())
            {
                var target = t.Folder.CreateSubdirectory("target");
                var original = new FileInfo(Path.Combine(t.Folder.FullName, "a.b.txt"));
                Assert.Equal(Path.Combine(target.FullName, "a.b.txt"), FileUtils.CreateUniqueFileCopyPath(target, original).FullName);

                File.WriteAllText(Path.Combine(target.FullName, "a.b.txt"), "");
                File.WriteAllText(Path.Combine(target.FullName, "a.b_1.txt"), "");
                Assert.Equal(Path.Combine(target.FullName, "a.b_2.txt"), FileUtils.CreateUniqueFileCopyPath(target, original).FullName);
                Assert.Null(FileUtils.CreateUniqueFileCopyPath(null, original));
            }
        }

        [Fact]
        public void SeparateFilesForManagement_SplitsProjectFilesResourcesFoldersAndPublicPaths()
        {
            using (var t = new ProjectTestData())
            {
                var root = t.Folder.CreateSubdirectory("sel");
                var sub = root.CreateSubdirectory("sub");
                File.WriteAllText(Path.Combine(root.FullName, "x.CODXFP"), "");
                File.WriteAllText(Path.Combine(root.FullName, "p.ppaths"), "");
                File.WriteAllText(Path.Combine(sub.FullName, "pic.png"), "");
                File.WriteAllText(Path.Combine(sub.FullName, "v.mvdxfp"), "");
                File.WriteAllText(Path.Combine(sub.FullName, "q.ppaths"), "");

                var (project, resources, folders, paths) = FileUtils.SeparateFilesForManagement(root.GetFileSystemInfos());

                Assert.Equal(new[] { "v.mvdxfp", "x.CODXFP" }, project.Select(x => x.Name).OrderBy(x => x));
                Assert.Equal(new[] { "pic.png" }, resources.Select(x => x.Name));
                Assert.Equal(new[] { "sub" }, folders.Select(x => x.Name));
                // public paths files are taken from the selected level only; those in sub folders are dropped
                Assert.Equal(new[] { "p.ppaths" }, paths.Select(x => x.Name));
            }
        }

        [Fact]
        public void DeleteFilesSkipIn_KeepsFilesWithTheGivenExtensions_InAllSubFolders()
        {
            using (var t = new ProjectTestData())
            {
                var root = t.Folder.CreateSubdirectory("del");
                var sub = root.CreateSubdirectory("sub");
                File.WriteAllText(Path.Combine(root.FullName, "keep.simuser"), "");
                File.WriteAllText(Path.Combine(root.FullName, "a.txt"), "");
                File.WriteAllText(Path.Combine(sub.FullName, "b.tar.gz"), "");
                File.WriteAllText(Path.Combine(sub.FullName, "c.tar.gz"), "");

                FileUtils.DeleteFilesSkipIn(root, new[] { "simuser", "tar.gz" });
                Assert.Equal(new[] { "b.tar.gz", "c.tar.gz", "keep.simuser" },
                    root.GetFiles("*", SearchOption.AllDirectories).Select(x => x.Name).OrderBy(x => x));

                FileUtils.DeleteFilesSkipIn(root, new string[0]);
                Assert.Empty(root.GetFiles("*", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void ProjectSearch_FindsTheProjectWithTheId_BelowTheResourceFolders()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, _) = t.Open(io);
                var id = project.GlobalID;
                ProjectTestData.Close(io, project);

                Assert.True(ProjectSearch.ProjectHasExpectedId(id, t.File));
                Assert.False(ProjectSearch.ProjectHasExpectedId(Guid.NewGuid(), t.File));
                Assert.Empty(t.Folder.GetDirectories());

                var assets = new AssetManager();
                assets.PathsToResourceFiles.Add(t.Folder.CreateSubdirectory("elsewhere").FullName);
                assets.PathsToResourceFiles.Add(t.Folder.FullName);
                Assert.Equal(t.File.FullName, ProjectSearch.FindProject(id, t.File.Name, assets)?.FullName);
                Assert.Null(ProjectSearch.FindProject(Guid.NewGuid(), t.File.Name, assets));
                Assert.Throws<ArgumentException>(() => ProjectSearch.FindProject(id, "?", assets));
            }
        }

        [Fact]
        public void LoadAfterCrash_WithDeveloperMistake_SavesARecoveryProject_OtherCausesOnlyRemoveTheFolder()
        {
            using (var t = new ProjectTestData())
            {
                // a session that crashed: the project stays unpacked and the error log names a developer mistake
                var io = new ZipProjectIO(null);
                var (crashed, _) = t.Open(io);
                var crashId = crashed.GlobalID;
                File.WriteAllText(Path.Combine(crashed.ProjectUnpackFolder.FullName, "extra.txt"), "kept");
                ExceptionToFileWriter.WriteErrorLog(crashed.ProjectUnpackFolder.FullName, new Exception("crash"), new[] { (int)ProjectErrCode.ERR_ON_DEVELOPER_MISTAKE });

                var reloadIO = new ZipProjectIO(null);
                var (reloaded, _) = t.Open(reloadIO);
                Assert.Equal(RecoveryResult.RECOVERY_PROJECT_SAVED, reloadIO.LastRecovery.Item1);
                var recovery = new FileInfo(reloadIO.LastRecovery.Item2);
                Assert.Equal("Test_RECOVERY.simultan", recovery.Name);
                Assert.False(crashed.ProjectUnpackFolder.Exists);
                ProjectTestData.Close(reloadIO, reloaded);

                var (recovered, _) = t.Open(io, recovery);
                Assert.Equal(crashId, recovered.GlobalID);
                Assert.True(File.Exists(Path.Combine(recovered.ProjectUnpackFolder.FullName, "extra.txt")));
                ProjectTestData.Close(io, recovered);

                // a crash without developer mistake: nothing to recover, the folder goes
                var folder = t.Folder.CreateSubdirectory("~Other.simultan");
                Assert.Equal((RecoveryResult.NO_USER_ACTION_REQUIRED, (string)null),
                    ProjectRecovery.AttemptRecovery(folder, new[] { ProjectErrCode.ERR_ON_FILE_DELETE }));
                Assert.False(folder.Exists);
                Assert.Throws<ArgumentNullException>(() => ProjectRecovery.AttemptRecovery(t.Folder, new ProjectErrCode[0]));
            }
        }
    }
}
