/*
 * Tests how Common routes messages to the user or to a web caller, and how it writes logs.
 * Dialogs.Run captures the text of each message box, so an assertion checks what the user would
 * see. When calling arguments are present and the WebApp registry value is "True", no box appears:
 * the message goes to sOutFile and a line is added to the log. CallingArgs, sOutFile and the
 * registry value are shared static state, so the finally block resets them for later tests.
 */
using System;
using System.IO;
using System.Linq;
using Global;
using Xunit;

namespace FindAlike.Tests
{
    /// <summary>Messages and logs (group 9).</summary>
    public class GlobalMessageTests
    {
        [Fact]
        public void MessagesGoToTheUserOrToTheWebCaller()
        {
            Common.CallingArgs = null;
            Assert.False(Common.CallingArgsPresent());
            Assert.Equal(new[] { "Disk full" }, Dialogs.Run(() => Common.ShowUserError("Disk full", "Error")).ToArray());
            Assert.Equal(new[] { "Saved" }, Dialogs.Run(() => Common.ShowUserMessage("Saved")).ToArray());

            // An empty argument array counts as absent, just as null does; only a non-empty array
            // switches to the web path.
            Common.CallingArgs = new string[0];
            Assert.False(Common.CallingArgsPresent());
            Common.CallingArgs = new[] { "-tags" };
            Assert.True(Common.CallingArgsPresent());
            Common.AppNameKey.SetValue("WebApp", "True");
            Assert.True(Common.IsWebApp());
            Common.sOutFile = TestHost.NewPath(".json");
            try
            {
                // On the web path no dialog is recorded. The text is written unchanged to
                // sOutFile, and the last log line ends with "contains <text>.".
                Assert.Empty(Dialogs.Run(() => Common.ShowUserMessage("{\"ok\":true}")));
                Assert.Equal("{\"ok\":true}", File.ReadAllText(Common.sOutFile));
                Assert.Contains("contains {\"ok\":true}.", File.ReadAllLines(Path.Combine("/tmp", "SetTags Log.txt")).Last());
            }
            finally
            {
                // Points Console output back at standard output with AutoFlush, so later tests
                // write to the real console.
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
                Common.CallingArgs = null;
                Common.sOutFile = "";
                Common.AppNameKey.DeleteValue("WebApp");
            }
            Assert.False(Common.IsWebApp());
        }

        [Fact]
        public void LogsAreWritten()
        {
            var w = new StringWriter();
            Common.Log("indexed", w);
            Assert.Contains("Log Entry : ", w.ToString());
            Assert.Contains("  :indexed", w.ToString());

            string file = TestHost.NewPath(".log");
            // The third argument is a flags mask that admits only Error and Success entries. The
            // Information entry below is therefore dropped, and the file ends with two lines.
            var log = new Norrovia.EventLog(file, false, Norrovia.EventLog.EntryType.Error | Norrovia.EventLog.EntryType.Success);
            Assert.Equal(file, log.File);
            log.WriteEntry("done", Norrovia.EventLog.EntryType.Success);
            log.WriteEntry("noise", Norrovia.EventLog.EntryType.Information);
            log.WriteEntry("failed", "Crawler", Norrovia.EventLog.EntryType.Error);
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            // Each line is a run of bracketed fields: a type label padded to seven characters,
            // further fields, the optional source, and last the message.
            Assert.StartsWith("[SUCCESS][", lines[0]);
            Assert.EndsWith("][done]", lines[0]);
            Assert.StartsWith("[ ERROR ][", lines[1]);
            Assert.EndsWith("][Crawler][failed]", lines[1]);
        }
    }
}
