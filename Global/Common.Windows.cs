/*
 * Windows-specific helpers for a static partial class that also holds shared settings and state.
 * They probe the registry for installed search filters and programs, query shell file
 * associations, classify files by extension, list files oldest-first, append to a log in the temp
 * folder, resolve mapped drives and check remote URLs, and open Outlook PST files to export their
 * contents. Several helpers chain together: CheckFileStatus uses the extension tables, IsSetTags
 * and checkInstalled. GetFilterList and IsPDFIfilterInstalled share the same registry walk through
 * ReadStrFromHKLM. LogMessageToFile builds its path from GetTempPath.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using Microsoft.Win32;
using System.IO.Compression;
using SearchAPILib;
using VistaDB.Provider;
using ICSharpCode.SharpZipLib.Zip;

using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace Global
{
	public static partial class Common
	{
		private static SearchAPILib.ISearchQueryHelper cHelper;
		public static VistaDB.Provider.VistaDBDataAdapter adTextRegexVDB;
		public static VistaDB.Provider.VistaDBDataAdapter adSourceIndexesVDB;
		public static System.Data.SqlClient.SqlDataAdapter adTextRegex;
		public static System.Data.SqlClient.SqlDataAdapter adSourceIndexes;

		public static int MinKeywords;
		public static int MaxKeywords;
		public static int Mismatches;
		public static double KeywordsPercent;
		public static bool UseFirst;
		public static int MaxWords;

		public static string UnpackDataStore;
		public static string FileOpened;
		public static bool bDebug;
		public static bool bEmailTo;
		public static bool bStop;
		public static string sMatchClusterVector;
		public static string sShareSearch;
		public static string AdvancedSearchQuery;
		public static string UserQuery;
		public static int ResultCount;
		public static int QueryMode;
		public static object properties;
		public static Microsoft.Office.Interop.Outlook.MailItem mailItem;
		public static string LaunchApp;
		public static int MailItemCount;
		public static string ClassifierLocation;
		public static double KlarityThreshold;
		public static int giFileID;
		public static int giIndexID;
		public static bool bDADatabase;
		public static IEnumerable<int> lst1;
		public static IEnumerable<int> lst2;
		public static IEnumerable<int> pId;
		public static Process proc;

		/// <summary>
		/// Checked against iUserCount, which starts at zero here and is changed only by code
		/// outside this file.
		/// </summary>
		public static int iMaxUsers = 50;  // limit users running SetTags - this can be changed in database to different number
		public static int iUserCount = 0;

		[DllImport("shell32.dll")]
		public static extern int FindExecutable(string fileName, string fileDir, System.Text.StringBuilder buffer);

		/// <summary>
		/// SetLastError lets callers read the Win32 error after a nonzero return; GetUNC2 only
		/// checks the return code.
		/// </summary>
		[DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int WNetGetConnection(
			[MarshalAs(UnmanagedType.LPTStr)] string localName,
			[MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
			ref int length);

		[DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
		public static extern uint AssocQueryString(
			AssocF flags,
			AssocStr str,
			string pszAssoc,
			string pszExtra,
			[Out] StringBuilder pszOut,
			ref uint pcchOut);

		/// <summary>
		/// Passing a null value name reads the key's default (unnamed) value.
		/// </summary>
		static string ReadStrFromHKLM(string key)
		{
			return ReadStrFromHKLM(key, null);
		}
		/// <summary>
		/// The key is tried first in the process's default registry view, then in the 64-bit view,
		/// so a 32-bit process can still find keys that exist only on the 64-bit side. Returns null
		/// when the key is absent from both views; a non-string value would fail the cast.
		/// </summary>
		static string ReadStrFromHKLM(string key, string value)
		{
			var hklm = Microsoft.Win32.Registry.LocalMachine;
			var regKey = hklm.OpenSubKey(key);
			if (regKey == null)
			{
				var hklmview = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
													   RegistryView.Registry64);
				regKey = hklmview.OpenSubKey(key);
				if (regKey == null)
				{
					return null;
				}
			}
			using (regKey)
			{
				return (string)regKey.GetValue(value);
			}
		}
		/// <summary>
		/// Builds a semicolon-terminated, lowercased list of extensions whose persistent handler
		/// leads to a registered add-in whose InprocServer32 path does not contain "query.dll", for
		/// example ".docx;.pdf;". Returns null if Software\Classes cannot be opened, and an empty
		/// string if no extension qualifies.
		/// </summary>
		public static string GetFilterList()
		{
			string sFilters = "";
			var classes = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Classes");
			if (classes == null) return null;
			using (classes)
			{
				var subKeys = classes.GetSubKeyNames();
				foreach (string e in subKeys)
				{
					// Only extension keys such as ".pdf" are examined; ProgID and CLSID entries
					// are skipped.
					if (e[0] == '.')
					{
						// e.B. @ = {F07C7490-9B2E-11d1-B6A7-00C04FC2C409}
						RegistryKey pers = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Classes\\" + e + "\\PersistentHandler");
						if (pers == null) continue;
						string persGUID;
						using (pers)
						{
							persGUID = (string)pers.GetValue(null);
						}
						if (persGUID != null)
						{
							// The default value of this subkey is itself a CLSID, which is then
							// used to look up the DLL that implements it.
							string addIn = ReadStrFromHKLM("Software\\Classes\\CLSID\\" + persGUID + "\\PersistentAddinsRegistered\\{89BCB740-6119-101A-BCB7-00DD010655AF}");
							string dllDef = ReadStrFromHKLM("Software\\Classes\\CLSID\\" + addIn + "\\InprocServer32");
							// addIn is checked after the second lookup, so a null addIn still
							// produces a lookup that simply returns null.
							if (dllDef != null && addIn != null && dllDef.IndexOf("query.dll") < 0)
							{
								sFilters = sFilters + e.ToLower() + ";";
							}
						}
					}
				}
			}
			return sFilters;
		}

        /// <summary>
        /// Walks the registry in the same way as GetFilterList, but stops at the first match for
        /// ".pdf". Any exception is shown to the user and treated as not installed.
        /// </summary>
        public static bool IsPDFIfilterInstalled()
        {
            try
            {
                var classes = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Classes");
                using (classes)
                {
                    var subKeys = classes.GetSubKeyNames();
                    string persGUID;
                    foreach (string e in subKeys)
                    {
                        if (e[0] == '.')
                        {
                            // e.B. @ = {F07C7490-9B2E-11d1-B6A7-00C04FC2C409}
                            RegistryKey pers = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Classes\\" + e + "\\PersistentHandler");
                            if (pers == null) continue;
                            using (pers)
                            {
                                persGUID = (string)pers.GetValue(null);
                            }
                            if (persGUID != null)
                            {
                                string addIn = ReadStrFromHKLM("Software\\Classes\\CLSID\\" + persGUID + "\\PersistentAddinsRegistered\\{89BCB740-6119-101A-BCB7-00DD010655AF}");
                                string dllDef = ReadStrFromHKLM("Software\\Classes\\CLSID\\" + addIn + "\\InprocServer32");
                                if (dllDef != null && addIn != null && dllDef.IndexOf("query.dll") < 0 && e.ToLower() == ".pdf")
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (System.Exception ex) {
                ShowUserError("Error in IsPDFIfilterInstalled - " + ex.Message, "");
                return false;
            }
        }

		/// <summary>
		/// TryParse uses the current culture, so "1,5" may parse in some locales and not in others;
		/// "NaN" and "Infinity" parse but are rejected.
		/// </summary>
		public static bool IsDoubleRealNumber(string valueToTest)
		{
			double resultDouble = 0.0;

			if ((Double.TryParse(valueToTest, out resultDouble)) &&
				 !Double.IsNaN(resultDouble) &&
				  !Double.IsInfinity(resultDouble))
			{
				// Double is a real number
				return true;
			}
			else
			{
				// Double is either unreal or not a number
				return false;
			}
		}

		/// <summary>
		/// Uses the usual two-call pattern. The first call has a null buffer and only reports the
		/// required length in characters, including the terminator; the API returns 1 (S_FALSE) in
		/// that case. The second call fills a buffer of that size and must return 0 (S_OK).
		/// </summary>
		public static string AssocQueryString(AssocStr association, string extension)
		{
			uint length = 0;
			uint ret = AssocQueryString(AssocF.None, association, extension, null, null, ref length);
			if (ret != 1)
			{
				throw new InvalidOperationException("Could not determine associated string");
			}

			System.Text.StringBuilder sb = new System.Text.StringBuilder((int)length); // (length-1) will probably work too as the marshaller adds null termination
			ret = AssocQueryString(AssocF.None, association, extension, null, sb, ref length);
			if (ret != 0)
			{
				throw new InvalidOperationException("Could not determine associated string");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Throws NullReferenceException if the CurrentVersion key cannot be opened.
		/// </summary>
		public static string WindowsProductName()
		{
			using RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
			string productName = (string)key.GetValue("ProductName");
			return productName;
		}

		/// <summary>
		/// Appends a trailing backslash so callers can concatenate a file name directly, for
		/// example "C:\Temp" becomes "C:\Temp\".
		/// </summary>
		public static string GetTempPath()
		{
			string TempPath = System.Environment.GetEnvironmentVariable("TEMP");
			if (!TempPath.EndsWith("\\")) TempPath += "\\";
			return TempPath;
		}

		/// <summary>
		/// GetUpperBound(0) is -1 for a zero-length array, so this returns true only for an array
		/// with at least one element.
		/// </summary>
		public static bool ArrayNotNullorEmpty(string[] sArray)
		{
			if (sArray == null) return false;
			if (sArray.GetUpperBound(0) < 0) return false;  // no upper bounds
			return true;  // passed
		}

		/// <summary>
		/// The file is reopened in append mode on every call and closed in finally, so each message
		/// is flushed even if formatting throws. Each line is "timestamp: message." with the
		/// general date/time format of the current culture.
		/// </summary>
		public static void LogMessageToFile(string msg)
		{
			StreamWriter sw = File.AppendText(Global.Common.GetTempPath() + "SetTags Log.txt");
			try
			{
				string logLine = System.String.Format("{0:G}: {1}.", System.DateTime.Now, msg);
				sw.WriteLine(logLine);
			}
			finally
			{
				sw.Close();
			}
		}

		/// <summary>
		/// True unless the bCaptionPro flag is set; CheckFileStatus uses it to decide how PDFs are
		/// handled.
		/// </summary>
		public static bool IsSetTags()
		{
			if (Global.Common.bCaptionPro) return false;
			else return true;
		}

		//***********************************************
		//* GetFilesOrderByModDate() ********************
		//***********************************************
		public static string[] GetFilesOrderByModDate(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly, string SkipString = "")
		{
			// searchPattern is a case-insensitive regex tested against each file's extension
			// including the dot, for example "\.(jpg|png)$". Files are sorted by ascending
			// LastWriteTime, so the oldest comes first. Any error, such as an invalid pattern or a
			// missing directory, is logged and yields an empty array.
			try
			{
				var re = new Regex(searchPattern, RegexOptions.IgnoreCase);
				var directory = new DirectoryInfo(path);
				var result = from file in directory.EnumerateFiles("*.*", searchOption)
							 where re.IsMatch(file.Extension)
							 orderby file.LastWriteTime
							 select file.FullName;
				// SkipString drops every path that contains it, with a case-sensitive ordinal
				// comparison anywhere in the full path, not only in the file name.
				if (SkipString != "")
				{
					var result2 = new List<string>();
					var newresult = result.ToList();
					for (int i = 0; i < newresult.Count(); i++)
					{
						if (newresult[i].IndexOf(SkipString) == -1)
						{
							result2.Add(newresult[i]);
						}
					}
					string[] returnResult = new string[] { };
					if (result2.Count > 0) returnResult = result2.ToArray();
					return returnResult;
				}
				else
				{
					return result.ToArray();
				}
			}
			catch (System.Exception ex)
			{
				LogError("GetFilesOrderByModDate Error", ex, "", "Error", true);
				return new string[] { };
			}
		}

		//***********************************************
		//* CheckFileStatus() ***************************
		//***********************************************
		public static bool CheckFileStatus(string sPath, FileStatus FileStatus)
		{
			if (string.IsNullOrEmpty(sPath))
			{
				return false;
			}
			// Every case compares against the lowercased extension, so "PHOTO.JPG" is treated like
			// ".jpg". A path with no extension gives "" and falls through to false.
			string ext = Path.GetExtension(sPath).ToLower();

			switch (FileStatus)
			{
				case FileStatus.InternalViewable: // Can be viewed in PictureBox, or MediaPlayer
					if (ext == ".pdf") return true;
					return (CheckFileExtMediaPlayer(ext) || CheckFileExtPictureBox(ext));
				case FileStatus.Captionable: // Can have Caption in Properties
					switch (ext)
					{
						case ".jpg":
						case ".jpeg":
						case ".tif":
						case ".tiff":
						case ".3g2":
						case ".3gp":
						case ".3gp2":
						case ".3gpp":
						case ".aif":
						case ".aifc":
						case ".aiff":
						case ".asf":
						case ".cda":
						case ".m1v":
						case ".m3u":
						case ".m4v":
						case ".mov":
						case ".mp2":
						case ".mp4":
						case ".mp4v":
						case ".mpa":
						case ".mpe":
						case ".mpeg":
						case ".wav":
						case ".wm":
						case ".wma":
							return true;
						case ".pdf":
							return true;
						default:
							return false;
					}
				case FileStatus.CaptionableAndSearchable: // Can be captioned and has searchable abilities (at least through SetTags)
					switch (ext)
					{
						case ".pdf":
							// A PDF counts as searchable only when some installed program's
							// DisplayName contains "PDF-ShellTools".
							if (checkInstalled("PDF-ShellTools")) return true;
							break;
						case ".jpg":
						case ".jpeg":
						case ".tif":
						case ".tiff":
							return true;
						default:
							return false;
					}
					return false;
				case FileStatus.CaptionInImage:
					switch (ext)
					{
						case ".jpg":
						case ".jpeg":
							return true;
					}
					return false;
				case FileStatus.PhotosApp:
					switch (ext)
					{
						case ".jpg":
						case ".jpeg":
						case ".tif":
						case ".tiff":
						case ".gif":
						case ".bmp":
						case ".rle":
						case ".png":
						case ".ico":
							return true;
						default:
							return false;
					}
				case FileStatus.PictureBox:
					// For PDFs this depends on IsSetTags; every other extension goes to the
					// PictureBox table.
					if ((ext == ".pdf") && IsSetTags()) return true;
					return CheckFileExtPictureBox(ext);
				case FileStatus.MediaPlayer:
					return CheckFileExtMediaPlayer(ext);
			}
			return false;
		}

		public static bool CallingArgsPresent()
		{
			// As in ArrayNotNullorEmpty, an empty array has an upper bound of -1.
			if (CallingArgs != null)
			{
				if (CallingArgs.GetUpperBound(0) == -1) return false;
				return true;
			}
			return false;
		}

		public static bool HasJpegHeader(string filename)
		{
			// The file is opened with the default FileShare.None, so it fails if another process
			// holds the file open. It throws EndOfStreamException if the file is shorter than four
			// bytes.
			using (BinaryReader binRead = new BinaryReader(File.Open(filename, FileMode.Open)))
			{
				UInt16 soi = binRead.ReadUInt16();  // Start of Image (SOI) marker (FFD8)
				UInt16 jfif = binRead.ReadUInt16(); // JFIF marker (FFE0) or EXIF (FFE1)
				// ReadUInt16 is little-endian, so bytes FF D8 read as 0xD8FF. For bytes FF D8 FF
				// E1, jfif is 0xE1FF, and 0xE1FF & 0xE0FF equals 0xE0FF, so the method returns
				// true.
				return (soi == 0xd8ff && (jfif & 0xe0ff) == 0xe0ff);
			}
		}

		// This checks only the extensions supported by the PictureBox
		//   Many other programs will view these files as well (Web Browser, Wordpad, etc.)
		public static bool CheckFileExtPictureBox(string sExt)
		{
			switch (sExt.ToLower())
			{
				case ".pdf":
				case ".bmp":
				case ".emf":
				case ".exif":
				case ".gif":
				case ".ico":
				case ".jpg":
				case ".jpeg":
				case ".png":
				case ".tif":
				case ".tiff":
					return true;
				default:
					return false;
			}
		}

		// This checks only the extensions supported by MediaPlayer
		//   Many other programs will play these files as well (Web Browser, etc.)
		public static bool CheckFileExtMediaPlayer(string sExt)
		{
			switch (sExt.ToLower())
			{
				case ".3g2":
				case ".3gp":
				case ".3gp2":
				case ".3gpp":
				case ".aif":
				case ".aifc":
				case ".aiff":
				case ".asf":
				case ".avi":
				case ".cda":
				case ".m1v":
				case ".m3u":
				case ".m4v":
				case ".m4p":
				case ".mov":
				case ".mp2":
				case ".mp3":
				case ".mp4":
				case ".mp4v":
				case ".mpa":
				case ".mpe":
				case ".mpeg":
				case ".mpg":
				case ".wav":
				case ".wm":
				case ".wma":
				case ".wmv":
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Searches both the native and the Wow6432Node uninstall lists for a DisplayName
		/// containing c_name, case-sensitive. Each subkey is closed once its name is read.
		/// </summary>
		public static bool checkInstalled(string c_name)
		{
			string displayName;

			// search in: LocalMachine
			using (RegistryKey uk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
			{
				if (uk != null)
				{
					// Select is lazy, so each subkey is opened only as the loop reaches it and
					// closed right after its DisplayName is read. Returning early still disposes
					// uk through the enclosing using.
					foreach (RegistryKey key in uk.GetSubKeyNames().Select(kn => uk.OpenSubKey(kn)))
					{
						displayName = key.GetValue("DisplayName") as string;
						key.Close();
						if (displayName != null && displayName.Contains(c_name))
						{
							return true;
						}
					}
					uk.Close();
				}
			}

			// search in: LocalMachine_32
			using (RegistryKey lm = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"))
			{
				if (lm != null)
				{
					foreach (RegistryKey key in lm.GetSubKeyNames().Select(kn => lm.OpenSubKey(kn)))
					{
						displayName = key.GetValue("DisplayName") as string;
						key.Close();
						if (displayName != null && displayName.Contains(c_name))
						{
							return true;
						}
					}
					lm.Close();
				}
			}
			return false;
		}

        /// <summary>
        /// Maps a local drive name such as "Z:" to its remote UNC name in a 512-character buffer.
        /// On any nonzero API result the input is returned unchanged; on an exception the error is
        /// logged and an empty string is returned.
        /// </summary>
        public static string GetUNC2(string path)
        {
            try
            {
                // The C# literal is four backslashes; that value is returned as-is without calling
                // the API.
                if (path == "\\\\\\\\") return path;  // this occurs
                var sb = new StringBuilder(512);
                var size = sb.Capacity;

                var r = WNetGetConnection(path, sb, ref size);
                if (r != 0) return path;
                return sb.ToString();
            }
            catch (System.Exception ex)
            {
                LogError("GetUNC2 Error", ex, "", "Error", false);
                return "";
            }
        }

		//***********************************************
		//* RemoteURLexists() ***************************
		//***********************************************
		public static bool RemoteURLExists(string url)
		{
			try
			{
				// work around for url's correctly not fixed by httpweb
				url = new Uri(url).AbsoluteUri;
				url = url.Replace("%2F", "/");
				url = url.Replace("%3A", ":");

				// A HEAD request with the current user's Windows credentials avoids downloading
				// the body. Non-success statuses make GetResponse throw, so 404 or 401 land in the
				// catch and return false; any other success code, such as 204, also returns false.
				HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
				request.Method = "HEAD";
				request.UseDefaultCredentials = true;
				request.PreAuthenticate = true;
				request.Credentials = CredentialCache.DefaultCredentials;
				using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
					return response.StatusCode == HttpStatusCode.OK;
			}
			catch
			{
				return false;
			}
		}

		//***********************************************
		//* IndexOfNth() ********************************
		//***********************************************
		public static int IndexOfNth(string str, char c, int n)
		{
			// Counts down from n at each occurrence of c. For example, "a/b/c" with '/' and n=2
			// returns 3. If n is zero or negative the count never reaches zero, so the result is
			// -1.
			int count = n;
			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] == c)
				{
					count -= 1;
					if (count == 0)
					{
						return i;
					}
				}
			}
			return -1;
		}

		//***********************************************
		//* ExtractPSTFile() ****************************
		//***********************************************
		public static void ExtractPstFile(string PstFilenameIn, string outFolder, string password = "")
		{
			try
			{
				// Starts the COM server with this CLSID through late activation and casts it to
				// the Outlook Application interface.
				Microsoft.Office.Interop.Outlook.Application app = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046")));
				Microsoft.Office.Interop.Outlook.NameSpace ns = app.GetNamespace("MAPI");

				string ok = "";
				// Outlook collections are 1-based. If the PST path begins with the folder of a
				// store that is already open, the method returns without extracting anything.
				for (int i = 1; i <= ns.Stores.Count; i++)
				{
					ok = Path.GetDirectoryName(ns.Stores[i].FilePath);
					if (PstFilenameIn.IndexOf(ok) == 0) return;
				}

				ns.Session.Logon("outlook", "", false, true);
				ns.Session.AddStore(PstFilenameIn);
				// Assumes the store just added appears as the last top-level folder; its contents
				// are written to outFolder by ProcessFolder.
				MAPIFolder mailbox = ns.Session.Folders.GetLast();
				ProcessFolder(mailbox, outFolder);

				// The store is detached before logoff so the PST is not left attached to the
				// profile. Any failure is logged and not rethrown, so callers cannot tell whether
				// extraction happened.
				ns.Session.RemoveStore(mailbox);
				ns.Logoff();
				ns = null;
				app.Quit();
				app = null;
				app.Quit();
				app = null;
			}
			catch (System.Exception ex)
			{
				LogError("ExtractPstFile", ex, "", "Error", false);
			}
		}
	}
}
