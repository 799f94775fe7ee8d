/*
 * Shared static helpers for a WinForms program. They convert paths (relative paths, and mapped
 * drive letters to UNC form), check numeric input and report problems through ShowUserError, and
 * split mapi: and file: style URLs into a folder path and an encoded item name. Small data helpers
 * run against either VistaDB or SQL Server: the connection-string overloads pick the provider with
 * IsVistaConnection, and the others take a connection by ref and open it when closed. SetConfig
 * writes one row of the Configuration table, using RecordExists to choose UPDATE or INSERT, then
 * rebuilds the in-memory ConfigVDB or ConfigSQL cache from the whole table. Many failures are
 * logged through LogError and become false, an empty string or no action rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using VistaDB.Provider;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib;
using System.IO;
using System.Diagnostics;
using log4net;
using System.Management;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Drawing.Printing;

namespace Global
{
    public static partial class Common
    {
        #region MakeRelativePath
        /// <summary>
        /// Returns toPath relative to fromPath using Uri.MakeRelativeUri. A fromPath without a
        /// trailing separator counts as a file, so its last segment is dropped: from C:\a\b\ to
        /// C:\a\c\d.txt gives ..\c\d.txt, while from C:\a\b it gives c\d.txt. Both inputs must be
        /// absolute, because the Uri constructor throws for a relative string.
        /// </summary>
        public static string MakeRelativePath(string fromPath, string toPath)
        {
            if (String.IsNullOrEmpty(fromPath)) throw new ArgumentNullException("fromPath");
            if (String.IsNullOrEmpty(toPath)) throw new ArgumentNullException("toPath");

            Uri fromUri = new Uri(fromPath);
            Uri toUri = new Uri(toPath);

            // Example: a file path compared against an http URL returns the http string exactly as
            // passed.
            if (fromUri.Scheme != toUri.Scheme) { return toPath; } // path can't be made relative.

            Uri relativeUri = fromUri.MakeRelativeUri(toUri);
            // MakeRelativeUri yields an escaped URI string, so escapes such as %20 are decoded
            // back to plain characters before returning.
            String relativePath = Uri.UnescapeDataString(relativeUri.ToString());

            if (toUri.Scheme.Equals("file", StringComparison.InvariantCultureIgnoreCase))
            {
                // Uri output uses forward slashes; for file paths they become the platform
                // separator so the result reads as a normal Windows path.
                relativePath = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            }

            return relativePath;
        }
        #endregion

        #region UNC functions
        /// <summary>
        /// Turns a path on a mapped network drive into its UNC form; any other path, including one
        /// only two characters long such as "Z:", comes back unchanged. Example: with Z: mapped to
        /// \\server\share, Z:\docs\a.txt has root Z:\ (3 characters), leaving docs\a.txt, and
        /// Path.Combine gives \\server\share\docs\a.txt. A null path throws at the Length check.
        /// </summary>
        public static string GetUNCPath(string originalPath)
        {
            // A 512-character buffer; size passes its capacity by ref so WNetGetConnection knows
            // how much room it has.
            StringBuilder sb = new StringBuilder(512);
            int size = sb.Capacity;

            // look for the {LETTER}: combination ...
            if (originalPath.Length > 2 && originalPath[1] == ':')
            {
                // don't use char.IsLetter here - as that can be misleading
                // the only valid drive letters are a-z && A-Z.
                char c = originalPath[0];
                if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z')
                {
                    // Only the two-character drive prefix is looked up; a zero result is treated
                    // as success, with sb then holding the share name.
                    int error = WNetGetConnection(originalPath.Substring(0, 2), sb, ref size);
                    if (error == 0)
                    {
                        DirectoryInfo dir = new DirectoryInfo(originalPath);

                        string pathRoot = Path.GetPathRoot(originalPath);
                        // GetFullPath normalises the path before the root is cut off, so segments
                        // such as .. are resolved; trailing white space is trimmed from the share
                        // name before combining.
                        string networkShare = Path.Combine(sb.ToString().TrimEnd(), Path.GetFullPath(originalPath).Substring(pathRoot.Length));

                        return networkShare;
                    }
                }
            }

            return originalPath;
        }
        #endregion UNC functions

        #region field validation
        /// <summary>
        /// Checks that sTest parses as an int and lies within the limits, showing an error and
        /// returning false on the first failure. Passing -999 for either limit turns that side's
        /// check off; the bounds themselves pass, so 5 with LowerLimit 5 is accepted. Example:
        /// ("Port", "70000", 1, 65535) fails the upper check. Convert.ToInt32 rejects "", "12.5"
        /// and values past the int range, while a null string converts to 0 and then goes through
        /// the limit checks.
        /// </summary>
        public static bool ValidateInteger(string ParamName, string sTest, int LowerLimit = -999, int UpperLimit = -999, string sMsg = "")
        {
            int i = 0;
            try
            {
                i = Convert.ToInt32(sTest);
            }
            catch (Exception ex)
            {
                // Here sMsg is appended, with no separator, to the short message only.
                ShowUserError(ParamName + "  not convertible to integer: " + ex.Message, ParamName + " invalid." + sMsg);
                return false;
            }
            if (!(LowerLimit == -999)) { if (i < LowerLimit) { ShowUserError(ParamName + "  must be greater than " + LowerLimit, ParamName + " invalid." + sMsg); return false; } }
            if (!(UpperLimit == -999)) { if (i > UpperLimit) { ShowUserError(ParamName + "  must be less than " + UpperLimit, ParamName + " invalid." + sMsg); return false; } }
            return true;
        }
        public static bool ValidateFloat(string ParamName, string sTest, double LowerLimit = -999, double UpperLimit = -999, string sMsg = "")
        {
            // sMsg gets a leading space and is appended to the detailed message of every error
            // below, unlike in ValidateInteger.
            if (sMsg != "") sMsg = " " + sMsg;
            double d = 0;
            try
            {
                d = Convert.ToDouble(sTest);
            }
            catch (Exception ex)
            {
                ShowUserError(ParamName + "  not convertible to float: " + ex.Message + sMsg, ParamName + " invalid");
                return false;
            }
            if (!(LowerLimit == -999)) { if (d < LowerLimit) { ShowUserError(ParamName + "  must be greater than " + LowerLimit + sMsg, ParamName + " invalid"); return false; } }
            if (!(UpperLimit == -999)) { if (d > UpperLimit) { ShowUserError(ParamName + "  must be less than " + UpperLimit + sMsg, ParamName + " invalid"); return false; } }
            return true;
        }
        #endregion field validation

        #region outlook tools
        /// <summary>
        /// Splits a URL into a folder path, returned through sFolder, and an item name, returned as
        /// the result. URL separators become backslashes and GetLongFolderName produces the folder.
        /// A folder starting "file" yields an empty result and a UNC-style path; one starting
        /// "mapi" yields an encoded name taken from the URL; any other prefix keeps the backslashed
        /// URL as the result. Several mapi parse failures return an empty string.
        /// </summary>
        public static string GetOutlookEntryID(string sURL, string sFile, ref string sFolder)
        {
            string newURL = "";
            try
            {
                newURL = sURL.Replace("://", ":/");
                newURL = newURL.Replace("/", "\\");
                sFolder = GetLongFolderName(newURL, '\\');
            }
            catch (Exception ex)
            {
                string sMsg = "GetOutlookEntryID process mapi and fwd slash";
                LogError(sMsg, ex, "", "Error");
                return "";
            }
            // sFolder needs at least four characters here; a shorter one makes Substring throw out
            // of this method, since the switch sits outside the try.
            switch (sFolder.Substring(0, 4))
            {
                case "file":
                    {
                        // Drops the five-character "file:" prefix; a result starting with one
                        // backslash gets a second, so \server\share becomes \\server\share.
                        sFolder = sFolder.Substring(5);
                        if (sFolder[0] == '\\' && sFolder[1] != '\\') sFolder = @"\" + sFolder;
                        newURL = "";
                        break;
                    }
                case "mapi":
                    {
                        // Six characters or fewer cannot hold the prefix plus a path, so nothing
                        // is returned.
                        if (sFolder.Length <= 6) return "";
                        // Skips the colon and the backslash that follows it.
                        int ind = sFolder.IndexOf(':') + 2;
                        sFolder = sFolder.Substring(ind);
                        string[] seps = new string[] { "\\" };
                        string mailbox = "";
                        string[] sa;
                        // An sFile starting with '/' ends the parse with an empty result. sFile
                        // must be non-empty and the folder must contain at least one backslash, or
                        // the indexing here throws; segment 1 of the split is the mailbox.
                        if (sFile[0] != '/')
                        {
                            sa = sFolder.Split(seps, System.StringSplitOptions.None);
                            mailbox = sa[1];
                        }
                        else
                        {
                            return "";
                        }
                        string myName = "";
                        // Without "/at=" the name is the URL's last segment; with it, the name is
                        // the segment before the last, so ".../abc/at=1" gives "abc".
                        if (sURL.IndexOf("/at=") == -1)
                        {
                            int ixLast = sURL.LastIndexOf('/');
                            myName = sURL.Substring(ixLast + 1);
                        }
                        else
                        {
                            int ixLast = sURL.LastIndexOf('/');
                            string sURL1 = sURL.Substring(0, ixLast);
                            ixLast = sURL1.LastIndexOf('/');
                            myName = sURL1.Substring(ixLast + 1);
                        }
                        // The result is the ProcessHangul encoding of the name, not the name
                        // itself.
                        newURL = ProcessHangul(myName);
                        // The mailbox keeps only the text before its last '(': "Box (x)" becomes
                        // "Box " with the space kept. No '(' stops the parse after a message box.
                        int ixFirst = mailbox.LastIndexOf('(');
                        if (ixFirst == -1)
                        {
                            MessageBox.Show("Parse of mailbox " + mailbox + " failed to find last (");
                            return "";
                        }
                        mailbox = mailbox.Substring(0, ixFirst);
                        // reconstruct remainder of folder name
                        string sTmp = "";
                        // Segments from index 3 onward are rejoined with backslashes, leaving out
                        // any that AllUnicode accepts; segments 0 and 2 are never used.
                        for (int ix = 3; ix <= sa.GetUpperBound(0); ix++)
                        {
                            if (!AllUnicode(sa[ix]))
                                sTmp += sa[ix] + "\\";
                            else
                            {
                                sFolder = sa[ix];
                            }
                        }
                        try
                        {
                            // Removing the trailing backslash fails when no segment was kept, and
                            // the catch then stores a fixed message text as the folder.
                            sFolder = mailbox + "\\" + sTmp.Remove(sTmp.Length - 1);
                        }
                        catch
                        {
                            sFolder = "FolderName too short";
                        }
                        break;
                    }
            }
            return newURL;
        }
        /// <summary>
        /// Builds a string from the last two hex digits of each character's code: U+AC00 formats as
        /// "AC00" and adds "00". ToString("X") does not pad, so a character below U+1000 has fewer
        /// than four digits and Substring throws; the error is logged and the digits gathered so
        /// far are returned.
        /// </summary>
        public static string ProcessHangul(string sIn)
        {
            string sRet = "";
            try
            {
                for (int ix = 0; ix < sIn.Length; ix++)
                {
                    int chardec = sIn[ix];
                    string char_hex = chardec.ToString("X");
                    sRet += char_hex.Substring(2, 2);
                }
            }
            catch (Exception ex)
            {
                LogError("ProcessHangul error", ex, "", "Error", true);
            }
            return sRet;
        }
        #endregion outlook tools
        #region Database

        /// <summary>
        /// Writes one Configuration row over a separate connection, then reloads ConfigVDB from
        /// every row. bNetwork sets the network column to 1 or 0 only when a new row is inserted;
        /// an update leaves the stored flag as it is. Errors are logged and not rethrown.
        /// </summary>
        public static void SetConfig(ref VistaDBConnection VDBconnection, string ConfigName, string ConfigValue, bool bNetwork = false)
        {
            try
            {
                // A second connection is built from the caller's connection string so the caller's
                // connection keeps its state; this one is disposed once the cache is reloaded.
                VistaDBConnection oConn = new VistaDBConnection(VDBconnection.ConnectionString);
                oConn.Open();
                int iNetwork;
                if (bNetwork)
                {
                    iNetwork = 1;
                }
                else
                {
                    iNetwork = 0;
                }

                VistaDBCommand sqlCommand;
                // RecordExists chooses between UPDATE and INSERT; it returns false when it fails,
                // so an error there leads to an insert attempt.
                if (RecordExists(ref oConn, "Configuration", "[Name]", ConfigName, "", true))
                {
                    // The command needs an open connection, so it is reopened if it is closed at
                    // this point.
                    if (oConn.State == ConnectionState.Closed) oConn.Open();
                    sqlCommand = new VistaDBCommand("Update Configuration Set [Value] = @value where [Name] = @name", oConn);
                    sqlCommand.Parameters.AddWithValue("@value", ConfigValue);
                    sqlCommand.Parameters.AddWithValue("@name", ConfigName);
                    var iCounter = sqlCommand.ExecuteScalar();
                }
                else
                {
                    if (oConn.State == ConnectionState.Closed) oConn.Open();
                    // The network flag, always 0 or 1, is written into the SQL text; name and
                    // value go in as parameters.
                    sqlCommand = new VistaDBCommand("Insert Into  Configuration([Name],[Value],network) Values (@name,@value," + iNetwork + ")", oConn);
                    sqlCommand.Parameters.AddWithValue("@name", ConfigName);
                    sqlCommand.Parameters.AddWithValue("@value", ConfigValue);
                    var iCounter = sqlCommand.ExecuteScalar();
                }
                // Clearing and refilling from the table keeps the cache equal to the stored rows,
                // including rows this call did not touch.
                ConfigVDB.Clear();
                string sSQL = "";
                var myAdapter = GetFromDB(ref oConn, "Select [Name],[Value] from Configuration", ref sSQL);
                foreach (DataRow myRow in myAdapter.Rows)
                {
                    ConfigVDB.Add(myRow[0].ToString(), myRow[1].ToString());
                }
                oConn.Dispose();
            }
            catch (Exception Ex)
            {
                LogError("SetConfig Error", Ex, "", "Error", true);
            }
        }

        /// <summary>
        /// Same write-then-reload sequence as the VistaDB overload, for SQL Server, refreshing
        /// ConfigSQL instead.
        /// </summary>
        public static void SetConfig(ref SqlConnection SQLconnection, string ConfigName, string ConfigValue, bool bNetwork = false)
        {
            try
            {
                SqlConnection oConn = new SqlConnection(SQLconnection.ConnectionString);

                oConn.Open();
                int iNetwork;
                if (bNetwork)
                {
                    iNetwork = 1;
                }
                else
                {
                    iNetwork = 0;
                }

                SqlCommand sqlCommand;
                if (RecordExists(ref oConn, "Configuration", "[Name]", ConfigName, "", true))
                {
                    if (oConn.State == ConnectionState.Closed) oConn.Open();
                    sqlCommand = new SqlCommand("Update Configuration Set [Value] = @value where [Name] = @name", oConn);
                    sqlCommand.Parameters.AddWithValue("@value", ConfigValue);
                    sqlCommand.Parameters.AddWithValue("@name", ConfigName);
                    var iCounter = sqlCommand.ExecuteScalar();
                }
                else
                {
                    if (oConn.State == ConnectionState.Closed) oConn.Open();
                    sqlCommand = new SqlCommand("Insert Into  Configuration([Name],[Value],network) Values (@name,@value," + iNetwork + ")", oConn);
                    sqlCommand.Parameters.AddWithValue("@name", ConfigName);
                    sqlCommand.Parameters.AddWithValue("@value", ConfigValue);
                    var iCounter = sqlCommand.ExecuteScalar();
                }
                ConfigSQL.Clear();
                string sSQL = "";
                var myAdapter = GetFromDB(ref oConn, "Select [Name],[Value] from Configuration", ref sSQL);
                foreach (DataRow myRow in myAdapter.Rows)
                {
                    ConfigSQL.Add(myRow[0].ToString(), myRow[1].ToString());
                }
                oConn.Dispose();
            }
            catch (Exception Ex)
            {
                LogError("SetConfig Error", Ex, "", "Error", true);
            }
        }
        /// <summary>
        /// Chooses the provider from the connection string. If the cache already holds entries the
        /// key is set there first, with Add used when the indexer throws; after the table is
        /// written the cache is cleared and reloaded regardless. The SQL Server branch asks the
        /// connection-string overload of RecordExists, which uses its own connection.
        /// </summary>
        public static void SetConfig(string sConnectionString, string ConfigName, string ConfigValue, bool bNetwork = false)
        {
            try
            {
                if (Common.IsVistaConnection(sConnectionString))
                {
                    // An empty cache is left for the reload below to fill.
                    if (ConfigVDB.Count > 0)
                    {
                        try
                        {
                            ConfigVDB[ConfigName] = ConfigValue;
                        }
                        catch
                        {
                            ConfigVDB.Add(ConfigName, ConfigValue);
                        }
                    }

                    var connection = new VistaDBConnection();
                    connection.ConnectionString = sConnectionString;
                    connection.Open();
                    int iNetwork;
                    if (bNetwork)
                    {
                        iNetwork = 1;
                    }
                    else
                    {
                        iNetwork = 0;
                    }

                    VistaDBCommand sqlCommand;
                    if (RecordExists(ref connection, "Configuration", "[Name]", ConfigName, "", true))
                    {
                        if (connection.State == ConnectionState.Closed) connection.Open();
                        sqlCommand = new VistaDBCommand("Update Configuration Set [Value] = @value where [Name] = @name", connection);
                        sqlCommand.Parameters.AddWithValue("@value", ConfigValue);
                        sqlCommand.Parameters.AddWithValue("@name", ConfigName);
                        var iCounter = sqlCommand.ExecuteScalar();
                    }
                    else
                    {
                        if (connection.State == ConnectionState.Closed) connection.Open();
                        sqlCommand = new VistaDBCommand("Insert Into  Configuration([Name],[Value],network) Values (@name,@value," + iNetwork + ")", connection);
                        sqlCommand.Parameters.AddWithValue("@name", ConfigName);
                        sqlCommand.Parameters.AddWithValue("@value", ConfigValue);
                        var iCounter = sqlCommand.ExecuteScalar();
                    }
                    ConfigVDB.Clear();
                    string sSQL = "";
                    var myAdapter = GetFromDB(ref connection, "Select [Name],[Value] from Configuration", ref sSQL);
                    foreach (DataRow myRow in myAdapter.Rows)
                    {
                        ConfigVDB.Add(myRow[0].ToString(), myRow[1].ToString());
                    }
                    connection.Dispose();
                }
                else
                {
                    if (ConfigSQL.Count > 0)
                    {
                        try
                        {
                            ConfigSQL[ConfigName] = ConfigValue;
                        }
                        catch
                        {
                            ConfigSQL.Add(ConfigName, ConfigValue);
                        }
                    }

                    var connection = new SqlConnection();
                    connection.ConnectionString = sConnectionString;

                    connection.Open();
                    int iNetwork;
                    if (bNetwork)
                    {
                        iNetwork = 1;
                    }
                    else
                    {
                        iNetwork = 0;
                    }

                    SqlCommand sqlCommand;
                    if (RecordExists(sConnectionString, "Configuration", "[Name]", ConfigName, "", true))
                    {
                        if (connection.State == ConnectionState.Closed) connection.Open();
                        sqlCommand = new SqlCommand("Update Configuration Set [Value] = @value where [Name] = @name", connection);
                        sqlCommand.Parameters.AddWithValue("@value", ConfigValue);
                        sqlCommand.Parameters.AddWithValue("@name", ConfigName);
                        var iCounter = sqlCommand.ExecuteScalar();
                    }
                    else
                    {
                        if (connection.State == ConnectionState.Closed) connection.Open();
                        sqlCommand = new SqlCommand("Insert Into  Configuration([Name],[Value],network) Values (@name,@value," + iNetwork + ")", connection);
                        sqlCommand.Parameters.AddWithValue("@name", ConfigName);
                        sqlCommand.Parameters.AddWithValue("@value", ConfigValue);
                        var iCounter = sqlCommand.ExecuteScalar();
                    }
                    ConfigSQL.Clear();
                    string sSQL = "";
                    var myAdapter = GetFromDB(ref connection, "Select [Name],[Value] from Configuration", ref sSQL);
                    foreach (DataRow myRow in myAdapter.Rows)
                    {
                        ConfigSQL.Add(myRow[0].ToString(), myRow[1].ToString());
                    }
                    connection.Dispose();
                }
            }
            catch (Exception Ex)
            {
                LogError("SetConfig Error", Ex, "", "Error", true);
            }
        }
        /// <summary>
        /// Runs SELECT TOP 1 * on the table and looks for sField among the returned columns.
        /// Returns false when the column is missing or the query throws, for example for a table
        /// that does not exist. Only the missing-column path closes the caller's connection. sTable
        /// goes into the SQL text as given.
        /// </summary>
        public static bool FieldExists(VistaDBConnection sqlConnection, string sTable, string sField)
        {
            //check to see if column exists
            DataTable myAnswer;
            string strSQL;
            try
            {
                myAnswer = new DataTable();

                strSQL = "Select TOP 1 * from " + sTable;

                var myAdapter = new VistaDBDataAdapter(strSQL, sqlConnection);

                myAdapter.Fill(myAnswer);

                var iCol = myAnswer.Columns.IndexOf(sField);
                if (iCol == -1)
                {
                    myAnswer.Dispose();
                    sqlConnection.Close();
                    return false;
                }
                return true;
            }
            catch (Exception Ex)
            {
                LogError("Field Exists Error", Ex, "", "Error", true);
                return false;
            }
        }
        public static bool RecordExists(ref VistaDBConnection sqlConnection, string sTable, string sField, object value, string sWhere = "", bool bShowErrScreen = true)
        {
            logger.Debug("RecordExists Begin");

            if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();


            var sqlCommand = new VistaDBCommand();
            sqlCommand.CommandTimeout = 600;
            if (sWhere != "")
            {
                // A filter that already begins with " AND " (leading space, upper case) is used
                // unchanged; anything else is prefixed with it.
                if (!sWhere.StartsWith(" AND "))
                {
                    sWhere = " AND " + sWhere;
                }
            }
            if (value is int)
            {
                // Integers are written straight into the SQL text; strings and dates are passed as
                // a parameter, so dates are compared as dates whatever the culture's text format.
                sqlCommand = new VistaDBCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = " + Convert.ToInt32(value) + sWhere, sqlConnection);
            }

            if (value is string || value is DateTime)
            {
                sqlCommand = new VistaDBCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = @value" + sWhere, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@value", value);
            }

            try
            {
                // The timeout comes from GetTimeout, replacing the 600 set above.
                sqlCommand.CommandTimeout = GetTimeout();
                int Count = (int)sqlCommand.ExecuteScalar();
                logger.Debug("RecordExists End");
                sqlCommand.Dispose();
                if (Count > 0)
                {
                    return true;
                }
                return false;

            }
            catch (Exception Ex)
            {
                LogError("RecordExists Error", Ex, sqlCommand.CommandText, "Error", bShowErrScreen);
                logger.Debug("RecordExists End Error");
                return false;
            }
        }
        /// <summary>
        /// SQL Server twin of the VistaDB overload with the same filter and parameter handling; the
        /// connection is opened when closed and left open. For a value that is not int, string or
        /// DateTime the SqlCommand has no text, ExecuteScalar throws, and the catch returns false.
        /// </summary>
        public static bool RecordExists(ref SqlConnection sqlConnection, string sTable, string sField, object value, string sWhere = "", bool bShowErrScreen = true)
        {
            logger.Debug("RecordExists Begin");

            if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();


            var sqlCommand = new SqlCommand();
            if (sWhere != "")
            {
                if (!sWhere.StartsWith(" AND "))
                {
                    sWhere = " AND " + sWhere;
                }
            }
            if (value is int)
            {
                sqlCommand = new SqlCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = " + Convert.ToInt32(value) + sWhere, sqlConnection);
            }

            if (value is string || value is DateTime)
            {
                sqlCommand = new SqlCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = @value" + sWhere, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@value", value);
            }

            try
            {
                sqlCommand.CommandTimeout = GetTimeout();
                int Count = (int)sqlCommand.ExecuteScalar();
                logger.Debug("RecordExists End");
                sqlCommand.Dispose();
                if (Count > 0)
                {
                    return true;
                }
                return false;

            }
            catch (Exception Ex)
            {
                LogError("RecordExists Error", Ex, sqlCommand.CommandText, "Error", bShowErrScreen);
                logger.Debug("RecordExists End Error");
                // On failure this overload returns false, as the VistaDB overload taking a
                // connection does.
                return false;
            }
        }
        /// <summary>
        /// Opens, uses and disposes its own connection, with the provider chosen from the string.
        /// value defaults to null, which matches neither the int branch nor the string/DateTime
        /// branch. The VistaDB branch takes its timeout from GetTimeout; the SQL Server branch does
        /// not call it.
        /// </summary>
        public static bool RecordExists(string sqlConnectionString, string sTable, string sField, object value = null, string sWhere = "", bool bShowErrScreen = true)
        {
            logger.Debug("RecordExists Begin");

            if (Common.IsVistaConnection(sqlConnectionString))
            {
                var sqlConnection = new VistaDBConnection(sqlConnectionString);
                sqlConnection.Open();

                if (sWhere != "")
                {
                    if (!sWhere.StartsWith(" AND "))
                    {
                        sWhere = " AND " + sWhere;
                    }
                }
                var sqlCommand = new VistaDBCommand();
                if (value is int)
                {
                    sqlCommand = new VistaDBCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = " + Convert.ToInt32(value) + sWhere, sqlConnection);
                }

                if (value is string || value is DateTime)
                {
                    sqlCommand = new VistaDBCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = @value" + sWhere, sqlConnection);
                    sqlCommand.Parameters.AddWithValue("@value", value);
                }

                try
                {
                    sqlCommand.CommandTimeout = GetTimeout();
                    int Count = (int)sqlCommand.ExecuteScalar();
                    // The connection is closed and disposed before the result is returned.
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                    logger.Debug("RecordExists End");
                    if (Count > 0)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception Ex)
                {
                    LogError("RecordExists Error", Ex, sqlCommand.CommandText, "Error", bShowErrScreen);
                    logger.Debug("RecordExists End Error");
                    // Same as the SqlConnection overload: an error reports the record as absent.
                    sqlConnection.Dispose();
                    return false;
                }
            }
            else
            {
                var sqlConnection = new SqlConnection(sqlConnectionString);
                sqlConnection.Open();
                if (sWhere != "")
                {
                    if (!sWhere.StartsWith(" AND "))
                    {
                        sWhere = " AND " + sWhere;
                    }
                }
                var sqlCommand = new SqlCommand();
                sqlCommand.CommandTimeout = 600;
                if (value is int)
                {
                    sqlCommand = new SqlCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = " + Convert.ToInt32(value) + sWhere, sqlConnection);
                }

                if (value is string || value is DateTime)
                {
                    sqlCommand = new SqlCommand("SELECT COUNT(*) from " + sTable + " where " + sField + " = @value" + sWhere, sqlConnection);
                    sqlCommand.Parameters.AddWithValue("@value", value);
                }

                try
                {
                    int Count = (int)sqlCommand.ExecuteScalar();
                    sqlConnection.Close();
                    sqlConnection.Dispose();
                    if (Count > 0)
                    {
                        return true;
                    }
                    return false;

                }
                catch (Exception Ex)
                {
                    LogError("RecordExists Error", Ex, sqlCommand.CommandText, "Error", bShowErrScreen);
                    // Errors report the record as absent.
                    sqlConnection.Dispose();
                    return false;
                }

            }
        }
        /// <summary>
        /// Reads CrawlerTimeout from AppNameKey, used as seconds for CommandTimeout, and falls back
        /// to 300 when the value is null. A value that does not convert to int throws to the
        /// caller; in RecordExists that lands in its catch.
        /// </summary>
        private static int GetTimeout()
        {
            int timeout = 0;
            Object oTimeout;
            oTimeout = Common.AppNameKey.GetValue("CrawlerTimeout");
            if (oTimeout == null) timeout = 300; else timeout = Convert.ToInt32(oTimeout);
            return timeout;
        }
        /// <summary>
        /// Deletes rows where sField equals value, or differs from it when bNot is set, and returns
        /// true only if at least one row was removed. An empty sField deletes every row of the
        /// table. value must be int, string or DateTime; anything else shows an error and returns
        /// false without running SQL. The connection is opened when closed and left open.
        /// </summary>
        public static bool RecordDelete(ref VistaDBConnection VDBConnection, string sTable, string sField = "", object value = null, bool bNot = false)
        {
            string sEqual = " = ";
            string sQuote = " = ";
            if (bNot)
            {
                sEqual = " <> ";
                sQuote = " <> ";
            }
            if (VDBConnection.State == ConnectionState.Closed) VDBConnection.Open();
            var sqlCommand = new VistaDBCommand();
            if (sField == "")
            {
                sqlCommand = new VistaDBCommand("Delete from " + sTable, VDBConnection);
            }
            else
            {
                if (!(value is int || value is string || value is DateTime))
                {
                    var sMsg = "RecordDelete - object type is not int, string or DateTime";
                    Common.ShowUserError(sMsg, "");
                    return false;
                }
                if (value is int)
                {
                    // Ints go into the SQL text; strings and dates are passed as @value.
                    sqlCommand = new VistaDBCommand("Delete from " + sTable + " where " + sField + sEqual + Convert.ToInt32(value), VDBConnection);
                }
                if (value is string || value is DateTime)
                {
                    sqlCommand = new VistaDBCommand("Delete from " + sTable + " where " + sField + sQuote + "@value", VDBConnection);
                    sqlCommand.Parameters.AddWithValue("@value", value);
                }
            }
            try
            {
                // No deleted rows, whether from no match or an empty table, gives false, the same
                // as an error.
                int deleteCount = sqlCommand.ExecuteNonQuery();
                if (deleteCount > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception Ex)
            {
                LogError("RecordDelete Error", Ex, "Command text = " + sqlCommand.CommandText, "Error");
                return false;
            }
        }
        /// <summary>
        /// Runs Query and binds its rows to the combo box, using the first column as both the
        /// stored value and the shown text. The using blocks close the connection once the rows are
        /// in the DataTable, before binding. A query error is logged and the combo box is not
        /// rebound; the query must return at least one column.
        /// </summary>
        public static void FillDropDownList(string sConnection, string Query, ComboBox DropDownName)
        {
            DataTable myTable = new DataTable();
            try
            {
                if (Common.IsVistaConnection(sConnection))
                {
                    using (var oConn = new VistaDBConnection(sConnection))
                    using (var command = new VistaDBCommand(Query, oConn))
                    {
                        oConn.Open();
                        myTable.Load(command.ExecuteReader());
                    }
                }
                else
                {
                    using (var oConn = new SqlConnection(sConnection))
                    using (var command = new SqlCommand(Query, oConn))
                    {
                        oConn.Open();
                        myTable.Load(command.ExecuteReader());
                    }
                }
                DropDownName.DataSource = myTable;
                DropDownName.ValueMember = myTable.Columns[0].ColumnName;
                DropDownName.DisplayMember = myTable.Columns[0].ColumnName;
            }
            catch (Exception Ex)
            {
                LogError("FillDropDown Error", Ex, "Query =" + Query);
            }
        }
        /// <summary>
        /// SQL Server version of RecordDelete with the same rules. Here the connection is opened
        /// only on the filtered path, so for an empty sField, which deletes every row, the caller
        /// must pass an open connection.
        /// </summary>
        public static bool RecordDelete(ref SqlConnection SQLConnection, string sTable, string sField = "", object value = null, bool bNot = false)
        {
            string sEqual = " = ";
            string sQuote = " = ";
            if (bNot)
            {
                sEqual = " <> ";
                sQuote = " <> ";
            }
            var sqlCommand = new SqlCommand();
            if (sField == "")
            {
                sqlCommand = new SqlCommand("Delete from " + sTable, SQLConnection);
            }
            else
            {
                if (!(value is int || value is string || value is DateTime))
                {
                    var sMsg = "RecordDelete - object type is not int, string or DateTime";
                    Common.ShowUserError(sMsg, "");
                    return false;
                }
                if (SQLConnection.State == ConnectionState.Closed) SQLConnection.Open();
                if (value is int)
                {
                    sqlCommand = new SqlCommand("Delete from " + sTable + " where " + sField + sEqual + Convert.ToInt32(value), SQLConnection);
                }

                if (value is string || value is DateTime)
                {
                    sqlCommand = new SqlCommand("Delete from " + sTable + " where " + sField + sQuote + "@value", SQLConnection);
                    sqlCommand.Parameters.AddWithValue("@value", value);
                }
            }
            try
            {
                int deleteCount = sqlCommand.ExecuteNonQuery();
                if (deleteCount > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception Ex)
            {
                LogError("RecordDelete Error", Ex, "Command text = " + sqlCommand.CommandText, "Error");
                return false;
            }
        }
        #endregion Database
    }
}
