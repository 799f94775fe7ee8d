/*
 * Checks the Common helpers for files and paths: sequence-numbered file names, path
 * classification, file access and listing, shell-backed steps, type detection, share display
 * names, and grid counting with DPI scaling. Each test works in its own folder from
 * TestHost.NewPath. The constructor creates a fresh database so that helpers which log errors have
 * an Errors table to write to. Some tests set shared static state on Common, such as Shares,
 * NetworkMachineName and DPIScale, and DPIScale is reset after use.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Global;
using Xunit;

namespace FindAlike.Tests
{
    /// <summary>Files and paths, file types, shares, grids (groups 6, 7, 11, 12).</summary>
    public class GlobalFileTests
    {
        /// <summary>Errors are logged to the local database.</summary>
        public GlobalFileTests() => TestHost.UseNewDatabase();

        /// <summary>
        /// Creates an empty directory at a new test path.
        /// </summary>
        static string NewFolder()
        {
            string dir = TestHost.NewPath("");
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes a one-character file so that it exists with a modification time, and returns its
        /// full path.
        /// </summary>
        static string Touch(string dir, string name)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, "x");
            return path;
        }

        [Fact]
        public void FileNamesGetTheNextFreeSequenceNumber()
        {
            string dir = NewFolder();
            string plan = Touch(dir, "Plan.doc");
            Touch(dir, "Plan(3).pdf");
            // The highest sequence among the Plan files is 3, from Plan(3).pdf whatever its
            // extension, so the next name is Plan(4).doc.
            Assert.Equal(dir + "\\Plan(4).doc", Common.AddFileNameSequenceNumber(plan));
            Assert.Equal(3, Common.GetMaxFileSequenceNumber(dir, "Plan*"));
            // A folder that does not exist gives 0 instead of an error.
            Assert.Equal(0, Common.GetMaxFileSequenceNumber(Path.Combine(dir, "missing"), "*"));
            Assert.Equal(12, Common.GetSeqFromName("C:\\d\\Plan(12).doc"));
            // IncrementFileName adds (1) to a name with no number, even though Plan(3).pdf exists.
            Assert.Equal(dir + "\\Plan(1).doc", Common.IncrementFileName(plan));
            Touch(dir, "Plan(1).doc");
            // Plan(1).doc is taken, so getNextFileName moves on to Plan(2).doc, while a name not
            // yet used comes back unchanged.
            Assert.Equal(Path.Combine(dir, "Plan(2).doc"), Common.getNextFileName(plan));
            Assert.Equal(Path.Combine(dir, "New.doc"), Common.getNextFileName(Path.Combine(dir, "New.doc")));
            // Slash and NUL become underscores, and the second overload truncates the name to the
            // given length.
            Assert.Equal("a_b_c", Common.MakeLegalFileName("a/b\0c"));
            Assert.Equal("abc", Common.MakeLegalFileName("abcdef", 3));
        }

        [Fact]
        public void PathsAreRelatedAndClassified()
        {
            // The relative path keeps forward slashes.
            Assert.Equal("b/c.txt", Common.MakeRelativePath("/tmp/a/", "/tmp/a/b/c.txt"));
            Assert.Equal("C:\\a\\b", Common.GetLongFolderName("C:\\a\\b\\c.txt", '\\'));
            Assert.True(Common.IsCloudPath("C:\\Users\\ann\\OneDrive\\x.docx"));
            Assert.False(Common.IsCloudPath("C:\\Users\\ann\\x.docx"));
            Assert.True(Common.IsTextFile("notes.txt"));
            // A .docx counts as text, but the same name with a ~$ prefix does not.
            Assert.True(Common.IsTextFile("Report.docx"));
            Assert.False(Common.IsTextFile("~$Report.docx"));
            Assert.False(Common.IsTextFile("photo.jpg"));
            string dir = NewFolder();
            // The test folder is local, yet it is reported as non-NTFS and non-Windows on the
            // machine running the tests.
            Assert.False(Common.IsNetworkPath(dir));
            Assert.True(Common.IsNonNTFSPath(dir));
            Assert.True(Common.IsNonWindows(dir));
            Assert.True(Common.IsNonNTFSPath("\\\\server\\share"));
        }

        [Fact]
        public void FileAccessIsReportedAndFilesListedOldestFirst()
        {
            string dir = NewFolder();
            string older = Touch(dir, "b.docx");
            // Backdating b.docx by an hour makes it the older file, so oldest-first order puts it
            // ahead of a.docx despite the names.
            File.SetLastWriteTime(older, DateTime.Now.AddHours(-1));
            string newer = Touch(dir, "a.docx");
            Touch(dir, "c.jpg");
            Assert.Equal(new[] { older, newer }, Common.GetFilesOrderByModDate(dir, "docx"));
            // The last argument names a file to leave out of the list.
            Assert.Equal(new[] { newer }, Common.GetFilesOrderByModDate(dir, "docx", SearchOption.TopDirectoryOnly, "b.docx"));

            Assert.True(Common.FileReadAccess(newer));
            // A missing file reports no read access.
            Assert.False(Common.FileReadAccess(Path.Combine(dir, "missing.docx"), false));
            Assert.False(Common.IsFileLocked(newer, false));
            Assert.False(Common.FileIsLocked(newer, FileAccess.Read));
            File.SetAttributes(older, FileAttributes.ReadOnly);
            Assert.True(Common.IsFileReadOnly(older));
            Assert.False(Common.IsFileReadOnly(newer));

            Directory.CreateDirectory(Path.Combine(dir, "sub", "deeper"));
            // Read-only is cleared before DeleteDirectory removes the folder tree, nested
            // subfolders included.
            File.SetAttributes(older, FileAttributes.Normal);
            Common.DeleteDirectory(dir);
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void WindowsShellStepsFailHereWithTheirOwnErrorPath()
        {
            string dir = NewFolder();
            bool failed = false;
            // DeleteFolder runs cmd.exe, which this machine does not have.
            var shown = Dialogs.Run(() => failed = Common.DeleteFolder(dir));
            Assert.True(failed);
            // DeleteFolder returns true on failure and shows one message that starts with its own
            // name.
            Assert.StartsWith("DeleteFolder", Assert.Single(shown));
            // GetExecutableFile asks shell32's FindExecutable.
            Assert.Throws<DllNotFoundException>(() => Common.GetExecutableFile(Touch(dir, "a.docx")));
        }

        [Fact]
        public void FileTypesAreRecognised()
        {
            string dir = NewFolder();
            string png = Path.Combine(dir, "a.png"), jpg = Path.Combine(dir, "a.jpg");
            // A 4 by 4 bitmap saved as PNG and as JPEG gives two real files, so the checks look at
            // content and not only at names.
            using (var bmp = new Bitmap(4, 4))
            {
                bmp.Save(png, ImageFormat.Png);
                bmp.Save(jpg, ImageFormat.Jpeg);
            }
            Assert.True(Common.IsJpegImage(jpg));
            Assert.False(Common.IsJpegImage(png));
            // Both the JPEG check and the header check reject the PNG.
            Assert.True(Common.HasJpegHeader(jpg));
            Assert.False(Common.HasJpegHeader(png));
            // Extensions are matched without regard to case.
            Assert.True(Common.CheckFileExtPictureBox(".PNG"));
            Assert.False(Common.CheckFileExtPictureBox(".mp4"));
            Assert.True(Common.CheckFileExtMediaPlayer(".mp4"));
            Assert.True(Common.CheckFileStatus("x.pdf", Common.FileStatus.InternalViewable));
            Assert.True(Common.CheckFileStatus("x.jpg", Common.FileStatus.Captionable));
            Assert.False(Common.CheckFileStatus("x.docx", Common.FileStatus.Captionable));
            // An empty name is not a picture-box file.
            Assert.False(Common.CheckFileStatus("", Common.FileStatus.PictureBox));
        }

        [Fact]
        public void FoldersShowAsTheirShare()
        {
            // Shares is static state: one share, Docs, mapped to C:\Data on a machine named HOST.
            Common.Shares = new DataTable();
            Common.Shares.Columns.Add("ShareName");
            Common.Shares.Columns.Add("LocalPath");
            Common.Shares.Rows.Add("Docs", "C:\\Data");
            Common.NetworkMachineName = "HOST";
            // A path under the share's local path becomes \\HOST\Docs plus the rest of the path,
            // and the share root itself maps to the bare share.
            Assert.Equal("\\\\HOST\\Docs\\Sub\\a.docx", Common.ShowAsShare("C:\\Data\\Sub\\a.docx"));
            Assert.Equal("D:\\Other\\a.docx", Common.ShowAsShare("D:\\Other\\a.docx"));
            Assert.Equal("\\\\HOST\\Docs", Common.ShowAsShare("C:\\Data"));
            // C:\Data2 only shares a text prefix with C:\Data, so it is not treated as inside the
            // share.
            Assert.Equal("C:\\Data2\\a.docx", Common.ShowAsShare("C:\\Data2\\a.docx"));
        }

        [Fact]
        public void GridRowsAreCountedAndWidthsScaled()
        {
            var dg = new DataGridView();
            dg.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Sel" });
            dg.Columns.Add("Name", "Name");
            dg.Rows.Add(true, "a");
            dg.Rows.Add(false, "b");
            dg.Rows.Add(true, "c");
            dg.Rows[2].Visible = false;
            Assert.Equal(3, Common.GetDGRowsShown(dg));
            // Row c is checked but hidden, so only row a counts as a checked row in column 0.
            Assert.Equal(1, Common.GetDGSelRowsShown(dg, 0));

            // SetDPIScale takes the AppliedDPI registry value; with 144 the scale is expected to
            // be 1.2, and SetDGColwidths then turns a width of 100 into 120.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Control Panel\\Desktop\\WindowMetrics").SetValue("AppliedDPI", 144);
            Common.SetDPIScale();
            Assert.Equal(1.2, Common.DPIScale);
            dg.Columns[1].Width = 100;
            Common.SetDGColwidths(dg);
            Assert.Equal(120, dg.Columns[1].Width);
            // DPIScale is static, so it is set back to 1.0 for other tests.
            Common.DPIScale = 1.0;

            // SetRegistryToleranceLevels writes ToleranceValue and a Tolerance4 subkey whose
            // MaxKeywords is the string 10.
            Common.SetRegistryToleranceLevels();
            Assert.Equal("Tolerance4", Common.AppNameKey.GetValue("ToleranceValue"));
            Assert.Equal("10", Common.AppNameKey.OpenSubKey("Tolerance4").GetValue("MaxKeywords"));
        }
    }
}
