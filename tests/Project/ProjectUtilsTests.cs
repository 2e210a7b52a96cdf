/*
 * Tests file helpers and the project life cycle against a temporary project from ProjectTestData.
 * The file helpers covered are copy-path numbering, splitting a folder tree into resources,
 * folders and public-path files, and selective deletion by extension. The project tests cover the
 * id check on an open or locked project and recovery after a crash. Each test runs inside a using
 * block, so its test data is disposed when the test ends. Projects are opened through a
 * ZipProjectIO and closed with ProjectTestData.Close before the same file is opened again.
 */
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
                // With nothing in the target folder, the copy path keeps the original name and
                // only the directory changes; the original file itself need not exist.
                Assert.Equal(Path.Combine(target.FullName, "a.b.txt"), FileUtils.CreateUniqueFileCopyPath(target, original).FullName);

                File.WriteAllText(Path.Combine(target.FullName, "a.b.txt"), "");
                File.WriteAllText(Path.Combine(target.FullName, "a.b_1.txt"), "");
                // Worked example: a.b.txt and a.b_1.txt are taken, so the next free name is
                // a.b_2.txt; the counter goes before the last extension only, so the inner dot of
                // a.b stays part of the name.
                Assert.Equal(Path.Combine(target.FullName, "a.b_2.txt"), FileUtils.CreateUniqueFileCopyPath(target, original).FullName);
                // A null target folder yields null instead of an exception.
                Assert.Null(FileUtils.CreateUniqueFileCopyPath(null, original));
            }
        }

        [Fact]
        public void SeparateFilesForManagement_ListsThePublicPathsOfSubFolders()
        {
            using (var t = new ProjectTestData())
            {
                var sub = t.Folder.CreateSubdirectory("data").CreateSubdirectory("sub");
                File.WriteAllText(Path.Combine(sub.FullName, "Test.ppaths"), "");
                File.WriteAllText(Path.Combine(sub.FullName, "plan.txt"), "");

                // The parent folder data is passed in and the walk reaches the nested sub folder;
                // the first item of the tuple is discarded.
                var (_, resources, folders, publicPaths) = FileUtils.SeparateFilesForManagement(new[] { sub.Parent });
                // Files ending in .ppaths are reported apart from ordinary resource files.
                Assert.Equal("Test.ppaths", Assert.Single(publicPaths).Name);
                Assert.Equal("plan.txt", Assert.Single(resources).Name);
                // The folder list holds the given folder itself as well as its subfolder, parent
                // first.
                Assert.Equal(new[] { "data", "sub" }, folders.Select(x => x.Name));
            }
        }

        [Fact]
        public void DeleteFilesSkipIn_KeepsFilesOfAKeptExtension_WhateverDotsTheirNameHas()
        {
            using (var t = new ProjectTestData())
            {
                var dir = t.Folder.CreateSubdirectory("work");
                File.WriteAllText(Path.Combine(dir.FullName, "report.v2.simuser"), "");
                File.WriteAllText(Path.Combine(dir.FullName, "users.simuser.txt"), "");

                // Only the extension after the last dot counts: report.v2.simuser is kept despite
                // its extra dot, while users.simuser.txt is deleted because its extension is txt;
                // kept extensions are given without a leading dot.
                FileUtils.DeleteFilesSkipIn(dir, new[] { "simuser" });
                Assert.Equal(new[] { "report.v2.simuser" }, dir.GetFiles().Select(x => x.Name));
            }
        }

        [Fact]
        public void CheckingTheIdOfAnOpenProject_KeepsItsFolder_SoThatItCanBeSaved()
        {
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, _) = t.Open(io);

                // The id check on the file of a project that is still open must leave the unpack
                // folder in place, which the next assertion and the Save rely on.
                Assert.True(ProjectSearch.ProjectHasExpectedId(project.GlobalID, t.File));
                Assert.True(Directory.Exists(project.ProjectUnpackFolder.FullName));
                io.Save(project, false);
                ProjectTestData.Close(io, project);

                // another running program has the project loaded: it holds the lock file beside its folder
                var otherFolder = t.Folder.CreateSubdirectory("~Test.simultan");
                // The stream stays open until the block ends; the id check inside must still
                // succeed and must leave the folder guarded by this lock in place.
                using (new FileStream(otherFolder.FullName + ".lock", FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.True(ProjectSearch.ProjectHasExpectedId(project.GlobalID, t.File));
                    Assert.True(Directory.Exists(otherFolder.FullName));
                }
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
                // The developer-mistake code in the error log is what later makes loading treat
                // this folder as worth recovering.
                ExceptionToFileWriter.WriteErrorLog(crashed.ProjectUnpackFolder.FullName, new Exception("crash"), new[] { (int)ProjectErrCode.ERR_ON_DEVELOPER_MISTAKE });
                // the session ends without unloading: its folder stays behind, used by no loaded project
                var leftover = new DirectoryInfo(Path.Combine(t.Folder.FullName, "~~Test.simultan"));
                // The folder is moved before Close, so it survives the close together with
                // extra.txt and the error log, under a name that the next load of the project
                // finds.
                Directory.Move(crashed.ProjectUnpackFolder.FullName, leftover.FullName);
                ProjectTestData.Close(io, crashed);

                // loading the project again finds the folder and saves its content beside the project file
                var recovery = new FileInfo(Path.Combine(t.Folder.FullName, "Test_RECOVERY.simultan"));
                var reloadIO = new ZipProjectIO(null);
                var (reloaded, _) = t.Open(reloadIO);
                // The recovery project is named after the project file with _RECOVERY appended,
                // and the leftover folder is removed once its content is saved.
                Assert.True(recovery.Exists);
                Assert.False(Directory.Exists(leftover.FullName));
                ProjectTestData.Close(reloadIO, reloaded);

                // The recovery file carries the crashed project's global id and the extra file
                // that was written into its unpacked folder.
                var (recovered, _) = t.Open(io, recovery);
                Assert.Equal(crashId, recovered.GlobalID);
                Assert.True(File.Exists(Path.Combine(recovered.ProjectUnpackFolder.FullName, "extra.txt")));
                ProjectTestData.Close(io, recovered);

                // a crash without developer mistake: nothing to recover, the folder goes
                var folder = t.Folder.CreateSubdirectory("~Other.simultan");
                // ERR_ON_FILE_DELETE alone gives NO_USER_ACTION_REQUIRED with a null path, and the
                // folder is deleted all the same.
                Assert.Equal((RecoveryResult.NO_USER_ACTION_REQUIRED, (string)null),
                    ProjectRecovery.AttemptRecovery(folder, new[] { ProjectErrCode.ERR_ON_FILE_DELETE }));
                Assert.False(folder.Exists);
            }
        }
    }
}
