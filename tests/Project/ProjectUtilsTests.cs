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

                // loading the project again finds the folder and saves its content beside the project file
                var recovery = new FileInfo(Path.Combine(t.Folder.FullName, "Test_RECOVERY.simultan"));
                var reloadIO = new ZipProjectIO(null);
                var (reloaded, _) = t.Open(reloadIO);
                Assert.True(recovery.Exists);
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
            }
        }
    }
}
