/*
 * Tests process lookup, process killing and restart batch files in Common, using real child
 * processes and the test database. StartSleeper copies /bin/sleep under a name of its own, so
 * counting or killing by that name sees only the processes these tests started. The restart test
 * reads the batch files written under the application data folder and under the executable
 * directory taken from the registry. It then counts the Errors rows logged when running them does
 * not succeed.
 */
using System;
using System.Diagnostics;
using System.IO;
using Global;
using Xunit;

namespace FindAlike.Tests
{
    /// <summary>Processes (group 13).</summary>
    public class GlobalProcessTests
    {
        /// <summary>
        /// Each test instance gets a new database; its connection string is used to count the
        /// logged errors.
        /// </summary>
        readonly string conn = TestHost.UseNewDatabase();

        /// <summary>A program of our own name, so that killing by name touches nothing else.</summary>
        static Process StartSleeper(string name)
        {
            Directory.CreateDirectory(TestHost.Dir);
            string exe = Path.Combine(TestHost.Dir, name);
            // The copy is made once and then reused. The |= keeps the file's existing permission
            // bits while adding user execute.
            if (!File.Exists(exe)) File.Copy("/bin/sleep", exe);
            new Mono.Unix.UnixFileInfo(exe).FileAccessPermissions |= Mono.Unix.FileAccessPermissions.UserExecute;
            return Process.Start(new ProcessStartInfo(exe, "60") { UseShellExecute = false });
        }

        [Fact]
        public void ProcessesAreFoundAndKilled()
        {
            var first = StartSleeper("fasleeper");
            var second = StartSleeper("fasleeper");
            Assert.True(Common.ProcessRunning("fasleeper"));
            Assert.Equal(2, Common.ProcessesRunning("fasleeper"));
            // Killing by process id ends only the first sleeper; the second must still be running.
            Common.KillProc(first.Id);
            Assert.True(first.WaitForExit(5000));
            Assert.False(second.HasExited);
            // The name is given in upper case yet still reaches the second sleeper, so name
            // matching ignores case here.
            Common.KillProc("FASLEEPER");
            Assert.True(second.WaitForExit(5000));
            Assert.False(Common.ProcessRunning("fasleeper"));
            Assert.Equal(0, Common.ProcessesRunning("fasleeper"));
        }

        [Fact]
        public void RestartsWriteTheirBatchFiles()
        {
            Common.CallingProgram = "FindAlike";
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\FindAlike";
            // Running the batch file is Windows' part: here it fails and is logged.
            Dialogs.Run(() => Common.CloseAndRestart());
            Assert.Equal(new[] { "taskkill /F /im LaunchFindAlike.exe", "start \"\" \"" + appData + "\\LaunchFindAlike.exe\"" },
                File.ReadAllLines(appData + "\\Restart.bat"));

            string exeDir = Common.ToStringArray(RegistryTools.GetSetting("FindAlike", "ExeDir", new string[1]))[0];
            string bat = Path.Combine(exeDir, "RestartLaunchFindAlike.bat");
            if (File.Exists(bat)) File.Delete(bat);
            Dialogs.Run(() => Common.CloseAndRestartFindAlike());
            Assert.Equal("start \"\" \"" + exeDir + "\\LaunchFindAlike.exe\"", File.ReadAllLines(bat)[1]);
            // One row for each of the two restart calls above.
            Assert.Equal(2, Common.RecordsInTable(conn, "Errors", " where ErrorText like 'CloseAndRestart%'"));
        }
    }
}
