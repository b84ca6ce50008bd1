using System.IO;
using Sytazo.IO;
using Xunit;

namespace Program.Tests
{
    public class LogAnalyzerTests
    {
        private static string WriteSideBarLog()
        {
            var folder = TestHelper.NewFolder();
            // Logging goes to a dated subfolder of this folder, which the analyzer then reads.
            Log.Init(new LogInitInfo { LogFolder = folder, AppVersion = "1.0.0" });
            // The lines that 003's SceneManager writes
            Log.Info("[Scene][new]新创建的场景ID为：S1;所属会话：sess1;场景类型：T");
            // S1 is locked and never unlocked or deleted. S2 is unlocked and S3 deleted after
            // locking, so answer 1 must name S1 only, even though S1's lock line is worded
            // differently.
            Log.Info("[Scene][lock]当前场景被锁定：S1;所属会话：sess1");
            Log.Info("[Scene][new]新创建的场景ID为：S2;所属会话：sess2;场景类型：T");
            Log.Info("[Scene][lock]场景被锁定：S2;所属会话：sess2");
            Log.Info("[Scene][unlock]场景被解锁：S2;所属会话：sess2");
            Log.Info("[Scene][new]新创建的场景ID为：S3;所属会话：sess3;场景类型：T");
            Log.Info("[Scene][lock]场景被锁定：S3;所属会话：sess3");
            Log.Info("[Scene][delete]删除场景：S3;所属会话：sess3");
            Log.Info("[Scene][current]当前场景为：S2;所属会话：sess2");
            // Reset after the lines are written, so the log no longer points at this folder.
            Log.Init(new LogInitInfo());
            return folder;
        }

        private static string Analyze(string folder, string answer)
        {
            // The date is entered as the short date (current culture) of the dated folder's last
            // write time.
            var date = new DirectoryInfo(Directory.GetDirectories(folder)[0]).LastWriteTime.ToShortDateString();
            // Answers on standard input: the folder, the date, the menu choice, then an empty
            // line.
            return TestHelper.RunMono(TestHelper.PartExe("LogAnalyzer", "LogAnalyzer.exe"), input: $"{folder}\n{date}\n{answer}\n\n").Output;
        }

        [Fact]
        public void Answer1_ListsTheSceneLeftLockedAndItsSession()
        {
            var output = Analyze(WriteSideBarLog(), "1");

            Assert.Contains("Not-delete and unlocked scene after locked：S1", output);
            Assert.Contains("Subordinate to the session:sess1", output);
            Assert.DoesNotContain("locked：S2", output);
            Assert.DoesNotContain("locked：S3", output);
        }

        [Fact]
        public void Answer2_ShowsTheCurrentSceneAndItsSession()
        {
            var output = Analyze(WriteSideBarLog(), "2");

            Assert.Contains("Current Scene：S2", output);
            Assert.Contains("Subordinate to the session:sess2", output);
        }

        [Fact]
        public void ADateWithoutLogTxt_IsReportedWithoutACrash()
        {
            var folder = TestHelper.NewFolder();
            // A dated folder that has a file but no Log.txt.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "2026-01-01")).FullName, "Other.txt"), "x");

            var output = Analyze(folder, "1");

            Assert.Contains("There is no Log.txt in the folder of this date", output);
            Assert.DoesNotContain("Exception", output);
        }
    }
}
