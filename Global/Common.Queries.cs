/*
 * Static helpers shared by the program's tools: reverse geocoding through a web service, user and
 * error reporting, JPEG detection, a connection and license check, regex and string utilities,
 * data access and configuration reads against either a VistaDB file or SQL Server, and path
 * resolution. Most database methods pick their engine with IsVistaConnection. They then either
 * reuse the shared LocalConnectionVDB, NetworkConnectionVDB or NetworkConnection objects or open a
 * connection of their own. The GetConfig overloads fill the static ConfigVDB or ConfigSQL caches
 * from the Configuration table on first use, so those caches and the shared connections are state
 * that every caller sees. Failures are mostly reported through LogError, which also writes a row
 * to the Errors table, and the method then returns an empty string, null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Data.SqlClient;
using VistaDB.Provider;
using Microsoft.Win32;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;

/// <summary>
/// The Global (really Common) routines used by the various programs
/// Contains stuff to look for  Local or SQL server tables, get and set configuration tables,
/// check licenses, control errors (LogError), 
/// </summary>

namespace Global
{
    public static partial class Common
    {
        // getAddressFromLatLong
        // Get address and other details from  Google geocode coordinates
        // Access the Geocode API from a browser with a URL such as the following:
        //    https://maps.googleapis.com/maps/api/geocode/json?latlng=40.714224,-73.961452&key=YOUR_API_KEY
        // sample response
        // <GeocodeResponse>
        //<status>OK</status> 
        // <result>
        // <type>neighborhood</type>
        // <type>political</type>
        // <formatted_address>Greenpoint, Brooklyn, NY, USA</formatted_address>
        // <address_component>
        //  <long_name>Greenpoint</long_name>
        //  <short_name>Greenpoint</short_name>
        //  <type>neighborhood</type>
        //  <type>political</type>
        // </address_component>
        // <address_component>
        //  <long_name>Brooklyn</long_name>
        //  <short_name>Brooklyn</short_name>
        //  <type>sublocality_level_1</type>
        //  <type>sublocality</type>
        //  <type>political</type>
        //</address_component>
        //<address_component>
        //  <long_name>Kings County</long_name>
        //  <short_name>Kings County</short_name>
        //  <type>administrative_area_level_2</type>
        //  <type>political</type>
        //</address_component>
        //<address_component>
        //  <long_name>New York</long_name>
        //  <short_name>NY</short_name>
        //  <type>administrative_area_level_1</type>
        //  <type>political</type>
        //</address_component>
        //<address_component>
        //  <long_name>United States</long_name>
        //  <short_name>US</short_name>
        //  <type>country</type> <type>political</type></address_component>
        //<geometry>
        //<location>
        //  <lat>40.7264945</lat>
        //  <lng>-73.9600844</lng>
        //</location>
        //  <location_type>APPROXIMATE</location_type>
        //<viewport><southwest><lat>40.7122056</lat><lng>-73.99760699999999</lng></southwest>
        //<northeast><lat>40.7478737</lat><lng>-73.9238582</lng></northeast>
        //</viewport></geometry><partial_match>true</partial_match>
        //</result>
        //</GeocodeResponse>

        public static string GetAddressFromLatLong(string coordinate, string file, bool bShowErrors = false)
        {
            try
            {
                // The coordinate string goes into the latlng value without escaping, so it must
                // already read "latitude,longitude" in decimal degrees, e.g.
                // "40.714224,-73.961452". The xml endpoint is requested so the reply can be read
                // with XmlDocument.
                string url = "https://maps.googleapis.com/maps/api/geocode/xml?latlng=" + coordinate + "&sensor=false&key=YOUR_API_KEY";
                XmlDocument doc = new XmlDocument();
                // XmlDocument.Load with a URL makes the HTTP request synchronously; network
                // failures and malformed replies throw and end in the catch below.
                doc.Load(url);
                // Any status other than OK, including one reporting no results, is logged with the
                // status text as the event and gives an empty string.
                string status = doc.SelectSingleNode("GeocodeResponse/status").InnerText;

                if (status != "OK")
                {
                    var Ex = new Exception("Geolocation request failed -  " + status);
                    LogError("GetLocationfromLatLong", Ex, status, "Error", bShowErrors, -1, Path.GetFileName(file), Path.GetDirectoryName(file));
                    return "";
                }

                // Only the first result is used; an OK response with no result element returns an
                // empty string without logging.
                XmlNodeList list = doc.GetElementsByTagName("result");
                if (list.Count == 0) return ""; 
                XmlNode result = list.Item(0);

                // If the first result has no formatted_address, SelectSingleNode returns null and
                // the resulting NullReferenceException is logged by the catch.
                return result.SelectSingleNode("formatted_address").InnerText;
            }
            catch (Exception Ex)
            {
                // file only labels the log row: its name and folder go to ErrFile and ErrFolder,
                // and bShowErrors decides whether LogError also shows a message box.
                LogError("GetAddressfromLatLong", Ex, "", "Error", bShowErrors, -1, Path.GetFileName(file), Path.GetDirectoryName(file));
                return "";
            }
        }

        /// <summary>
        /// ShowUserMessage    
        /// Handles difference between GUI - MessageBox   and console output.WriteLine    
        /// </summary>           
         public static void ShowUserMessage(string sMsg, string sCaption = "")
        {
            // A null CallingArgs is treated as an interactive run, so the text is shown in a
            // message box.
            if (CallingArgs == null)
                MessageBox.Show(sMsg, sCaption);
            else
            {
                // GetUpperBound(0) is -1 only for an empty array, so console output needs at least
                // one calling argument and IsWebApp to be true; otherwise a message box is still
                // used.
                if (CallingArgs.GetUpperBound(0) != -1 && IsWebApp())
                {
                    Common.LogMessageToFile("sOutFile " + Common.sOutFile + " contains " + sMsg);
                    // With sOutFile set, the message is appended to that file through a
                    // StreamWriter in append mode installed as Console.Out; with it empty, the
                    // text goes to the current console output.
                    if (Common.sOutFile != "")
                    {   // Open the output stream or JSON return value
                        StreamWriter outFile = new StreamWriter(Common.sOutFile, true); // Opened in console by CreateProcess, closed when process ends
                        Console.SetOut(outFile);
                        Console.Write(sMsg);
                        outFile.Close();
                    }
                    else
                        Console.Write(sMsg);
                }
                else
                    MessageBox.Show(sMsg, sCaption);
            }
        }
        /// LogError - Write exception message to errors table in database     
        /// using StackTrace to define location and line number of the error        
        public static void LogError(string ErrorMessage, Exception Ex, string ErrorEvent = "", string ErrorType = "Error", bool bShowMessage = true, int ID = -1, string errfile = null, string errfolder = null)
        {
            // The trace has frames only if Ex was actually thrown, and file and line numbers
            // appear only where debug symbols are available.
            var st = new StackTrace(Ex, true);

            try
            {
                // Get the top stack frame
                var frame = st.GetFrame(0);
                // Get the line number from the stack frame; an exception never thrown has none
                int line = frame?.GetFileLineNumber() ?? 0;

                // The display text puts caller message and event, full trace, top frame, line
                // number and exception message on separate lines; with no frame the frame part is
                // empty and the line is 0.
                string sMessage = ErrorMessage + " " + ErrorEvent  + "\r\n" + st.ToString() + "\r\n" + frame?.ToString()  + "\r\n" + line.ToString() + "\r\n" + Ex.Message;       

                // Communication via the WebApi
                if (CallingArgs != null && AppNameKey.GetValue("WebApp") != null)
                {
                    // In a web-app run (CallingArgs set and a WebApp value present in AppNameKey)
                    // the text also goes to ShowUserError; the message-box checks below still
                    // apply.
                    ShowUserError(sMessage, "");
                }
                if (bShowMessage)
                    MessageBox.Show(sMessage, "Error");

                // DeployDebug equal to "True" forces a message box even when bShowMessage is
                // false, so with both set the user sees the message twice.
                if (NullToEmpty(AppNameKey.GetValue("DeployDebug")) == "True")
                {
                    MessageBox.Show(sMessage, "Error");
                }
                
            }
            catch   // what if it was a problem with the connection?
            {
                // If building or showing the message throws, a shorter text is shown, still only
                // when bShowMessage is set; database logging goes ahead after this.
                if (bShowMessage)
                {
                    MessageBox.Show(ErrorMessage + " " + ErrorEvent + "\r\n" + st.ToString() + "\r\n\r\n" + Ex.Message, "Error");
                }
            }

            // Log the error on the database
            if (bLocalVista)
            {
                // For the local VistaDB store, logging is skipped when the database file named in
                // sEnv does not exist; this early return also skips the FatalError exit at the
                // end.
                if (!File.Exists(GetDbFromConnection(Common.sEnv))) return;
                var connection = new VistaDBConnection(Common.sEnv);
                // Open sits outside any try, so a connection that cannot be opened makes LogError
                // itself throw to its caller.
                connection.Open();
                var cmd = new VistaDBCommand();
                cmd.CommandText = "Insert Into Errors (FileID,RunID,UserName, ErrorDate, ErrorEvent,ErrorText,ErrorType,ExceptionMessage,InnerException,StackTrace,IndexID,ErrFile,ErrFolder,Application) " +
                                "Values (@FileID,@RunID,@UserName,@ErrorDate,@ErrorEvent,@ErrorText,@ErrorType,@ExceptionMessage,@InnerException,@StackTrace,@IndexID,@ErrFile,@ErrFolder,@Application)";
                // ID -1 means no specific file, so the row takes the current Common.giFileID; any
                // other ID is stored as given.
                switch (ID)
                {
                    case -1:
                        {
                            cmd.Parameters.AddWithValue("@FileID", Common.giFileID);
                            break;
                        }
                    default:
                        {
                            cmd.Parameters.AddWithValue("@FileID", ID);
                            break;
                        }
                }
                cmd.Parameters.AddWithValue("@RunID", Common.RunID);
                cmd.Parameters.AddWithValue("@UserName", Environment.UserName);
                cmd.Parameters.AddWithValue("@ErrorDate", DateTime.Now);
                cmd.Parameters.AddWithValue("@ErrorEvent", ErrorEvent);
                cmd.Parameters.AddWithValue("@ErrorText", ErrorMessage);
                cmd.Parameters.AddWithValue("@ErrorType", ErrorType);
                cmd.Parameters.AddWithValue("@ExceptionMessage", NullToEmpty(Ex.Message));
                // NullToEmpty calls ToString on the inner exception, so the column gets its type,
                // message and stack trace, or an empty string when there is none.
                cmd.Parameters.AddWithValue("@InnerException", NullToEmpty(Ex.InnerException));
                cmd.Parameters.AddWithValue("@StackTrace", NullToEmpty(Ex.StackTrace));
                cmd.Parameters.AddWithValue("@IndexID", Common.giIndexID);
                cmd.Parameters.AddWithValue("@ErrFile", NullToEmpty(errfile));
                cmd.Parameters.AddWithValue("@ErrFolder", NullToEmpty(errfolder));
                // The application name is the domain's friendly name up to the first dot, e.g.
                // "Tool.exe" becomes "Tool".
                cmd.Parameters.AddWithValue("@Application", AppDomain.CurrentDomain.FriendlyName.Split('.')[0]);
                cmd.Connection = connection;
                try
                {
                    // A failed insert is reported only in a message box, whatever bShowMessage
                    // says, and is not retried.
                    cmd.ExecuteNonQuery();
                }
                catch (Exception eg)
                {
                    MessageBox.Show(eg.Message + "\r\n" + eg.StackTrace);
                }
                connection.Close();
            }
            else
            {
                // The SQL Server log connection string is sEnv with dbLogin appended unchanged.
                SqlConnection connection = new SqlConnection(Common.sEnv + Common.dbLogin);
                connection.Open();
                var cmd = new SqlCommand();
                cmd.CommandText = "Insert Into Errors (FileID,RunID,UserName, ErrorDate, ErrorEvent,ErrorText,ErrorType,ExceptionMessage,InnerException,StackTrace,IndexID,ErrFile,ErrFolder,Application) " +
                                "Values (@FileID,@RunID,@UserName,@ErrorDate,@ErrorEvent,@ErrorText,@ErrorType,@ExceptionMessage,@InnerException,@StackTrace,@IndexID,@ErrFile,@ErrFolder,@Application)";
                // Unlike the VistaDB branch, this branch always records Common.giFileID and
                // ignores ID.
                cmd.Parameters.AddWithValue("@FileID", Common.giFileID);
                cmd.Parameters.AddWithValue("@RunID", Common.RunID);
                cmd.Parameters.AddWithValue("@UserName", Environment.UserName);
                cmd.Parameters.AddWithValue("@ErrorDate", DateTime.Now);
                cmd.Parameters.AddWithValue("@ErrorEvent", ErrorEvent);
                cmd.Parameters.AddWithValue("@ErrorText", ErrorMessage);
                cmd.Parameters.AddWithValue("@ErrorType", ErrorType);
                cmd.Parameters.AddWithValue("@ExceptionMessage", NullToEmpty(Ex.Message));
                cmd.Parameters.AddWithValue("@InnerException", NullToEmpty(Ex.InnerException));
                cmd.Parameters.AddWithValue("@StackTrace", NullToEmpty(Ex.StackTrace));
                cmd.Parameters.AddWithValue("@IndexID", Common.giIndexID);
                cmd.Parameters.AddWithValue("@ErrFile", NullToEmpty(errfile));
                cmd.Parameters.AddWithValue("@ErrFolder", NullToEmpty(errfolder));
                cmd.Parameters.AddWithValue("@Application", AppDomain.CurrentDomain.FriendlyName.Split('.')[0]);
                cmd.Connection = connection;
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch (Exception eg)
                {
                    MessageBox.Show(eg.Message + "\r\n" + eg.StackTrace);
                }
                connection.Close();
            }
            // FatalError ends the process with exit code 1, but only after the row has been
            // written or its failure shown.
            if (ErrorType == "FatalError")
            {
                Environment.Exit(1);
            }
        }
        /// IsJpegImage - Check if image jpeg encoded */
        public static bool IsJpegImage(string filename)
        {
            System.Drawing.Image img = null;
            try
            {
                // Image.FromFile decodes the file and keeps it locked until Dispose; a file that
                // cannot be read as an image raises OutOfMemoryException, which is treated as not
                // a JPEG.
                img = System.Drawing.Image.FromFile(filename);
                // RawFormat reflects the file's actual encoding, not its extension, so a PNG named
                // .jpg gives false.
                bool bJpeg = img.RawFormat.Guid == ImageFormat.Jpeg.Guid;

                img.Dispose();
                return bJpeg;
            }
            catch (OutOfMemoryException)
            {
                // Only OutOfMemoryException is caught; a missing file or an access error
                // propagates to the caller.
                if (img != null)
                    img.Dispose();
                return false;
            }


        }
        /// Check database connection and if so set registry 
        /// Takes a dictionary of key-value pairs as function Ref parameter and a small encrypted 
        /// string  or zero-length string to signal a demonstration mode
        /// If valid licence then write back strings from the encryption of this centre id
        /// otherwise dictionary not changed and license error text returned
        public static bool DatabaseConnection(string sConnection, string sRegKey, ref Label lblStatus, ref Dictionary<string, string> LicenseDetails, string sLicenseKeyIn = "")
        {

            Cursor.Current = Cursors.WaitCursor;

            // A null or empty connection string fails at once with a status message and no change
            // to AppNameKey or any connection.
            if (String.IsNullOrEmpty(sConnection))
            {
                lblStatus.Text = "No connection string supplied";
                return false;
            }
            // Add the username and password to the connection string, but not for Vista
            string sConnect = "";
            // SQL Server strings get the stored login appended after a semicolon that is added if
            // missing, e.g. "Server=db1" becomes "Server=db1;" followed by dbLogin; VistaDB
            // strings are used as given.
            if (!IsVistaConnection(sConnection))
            {
                sConnect = MakeStringEndWith(sConnection, ";") + dbLogin;
            }
            else
            {
                sConnect = sConnection;
            }

            // Test the connection string by attempting to open
            if (!TestConnection(sConnect))
            {
                // The failure text depends on sRegKey: "NetworkConnection" gives the network
                // message, any other key the local one.
                if (sRegKey == "NetworkConnection")
                {
                    lblStatus.Text = "Connection  to  Network database with connection " + sConnection + " failed. Use Local database connection if Network database not accessible.";
                }
                else
                {
                    lblStatus.Text = "Connection  to  Local database with connection " + sConnection + " failed. Check that  database is created and accessible.";
                }
                return false;
            }
            else
            {
                // The caller's string is stored under sRegKey, not sConnect, so the appended login
                // is not written to AppNameKey here.
                AppNameKey.SetValue(sRegKey, sConnection);
                if (IsSetTags() || CallingProgram == "FindAlike")
                    lblStatus.Text = "Registry entry HKCU\\Software\\FindAlike\\" + sRegKey + " set to " + sConnection;

                /* Get the license details for FindAlike or whatever calling program, or a demo key is supplied */
                string sLicenseKey = "";
                // A key supplied by the caller wins; otherwise it is read from the network
                // configuration under the calling program's name followed by "LicenseKey".
                if (sLicenseKeyIn == "")
                    sLicenseKey = GetConfig(Common.sEnvNetwork, CallingProgram + "LicenseKey");
                else
                    sLicenseKey = sLicenseKeyIn;
                // With no key anywhere, SetDemoLic gets an opened connection of the kind
                // sEnvNetwork names and an unopened one of the other kind; a non-empty result
                // makes the opened connection the shared network connection.
                if (sLicenseKey == "")
                {
                    // A license key needs setting to demo for 1 day
                    if (IsVistaConnection(Common.sEnvNetwork))
                    {
                        SqlConnection sqlNetworkConnection = new SqlConnection();
                        VistaDBConnection vistaNetworkConnection = new VistaDBConnection(Common.sEnvNetwork);
                        vistaNetworkConnection.Open();
                        sLicenseKey = SetDemoLic(ref vistaNetworkConnection, ref sqlNetworkConnection, ref lblStatus);
                        if (sLicenseKey != "")
                            NetworkConnectionVDB = vistaNetworkConnection;
                    }
                    else
                    {
                        SqlConnection sqlNetworkConnection = new SqlConnection(Common.sEnvNetwork);
                        sqlNetworkConnection.Open();
                        VistaDBConnection vistaNetworkConnection = new VistaDBConnection();
                        sLicenseKey = SetDemoLic(ref vistaNetworkConnection, ref sqlNetworkConnection, ref lblStatus);
                        if (sLicenseKey != "")
                            NetworkConnection = sqlNetworkConnection;
                    }

                }
                if (sLicenseKey != "")
                {
                    // The CheckLicense text is appended to the status label. The result of this
                    // method depends only on whether a key was found or produced, not on that
                    // text.
                    lblStatus.Text += ". " + CheckLicense(sLicenseKey, sEnvNetwork, ref lblStatus, ref LicenseDetails);
                    // When the network connection itself is being set, the shared network
                    // connection of the matching engine is closed if open and reopened on
                    // sConnect, so later queries use the string that carries the login.
                    if (sRegKey == "NetworkConnection")
                    {
                        if (IsVistaConnection(sConnection))
                        {
                            if (NetworkConnectionVDB.State == ConnectionState.Open) NetworkConnectionVDB.Close();
                            NetworkConnectionVDB.ConnectionString = sConnect;
                            NetworkConnectionVDB.Open();
                        }
                        else
                        {
                            if (NetworkConnection.State == ConnectionState.Open) NetworkConnection.Close();
                            NetworkConnection.ConnectionString = sConnect;
                            NetworkConnection.Open();
                        }
                    }
                    // A key passed in by the caller is saved to the network database's
                    // configuration through SetConfig, using the connection string just stored in
                    // AppNameKey.
                    if (sLicenseKeyIn != "")
                        SetConfig(AppNameKey.GetValue("NetworkConnection").ToString(), CallingProgram + "LicenseKey", sLicenseKeyIn, true);

                    Cursor.Current = Cursors.Default;
                    return true;
                }
                else
                {
                    Cursor.Current = Cursors.Default;
                    // No key could be found or created, so the connection string stays stored but
                    // the method reports failure.
                    return false;
                }
            }
        }

        /// Truncate - Extend string class with a means of truncating a long string in calling code*/
        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // Strings up to maxLength come back unchanged and longer ones are cut, e.g. "abcdef"
            // with 3 gives "abc"; a negative maxLength makes Substring throw for any non-empty
            // value.
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Regex Match - Does a regex for terms on the Query String
        /// e.g. strUniqueKey = MyRegex("1234-1234-3445-564/BNG/sss", @"[\w]*[ -][\w]/[\w]*");
        public static bool RegexMatch(string sTest, string Pattern, RegexOptions r = RegexOptions.IgnoreCase)
        {
            // Regex.Match looks for the pattern anywhere in sTest, so the match need not cover the
            // whole string, and case is ignored by default; a null argument or an invalid pattern
            // throws.
            Match M = Regex.Match(sTest, Pattern, r);
            if (M.Success)
            {
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Return the text between two strings
        /// Grabs all text :^
        //Regex sections example: http://www.dotnetperls.com/regex-between-tags
        public static string TextBetween(string sIn, string sStart, string sEnd)
        {
            try
            {
                // sStart and sEnd are used as regex patterns, so metacharacters in them must be
                // escaped. The lazy group with Singleline takes the shortest span, across line
                // breaks too, e.g. "<a>x</a><a>y</a>" between "<a>" and "</a>" gives "x".
                MatchCollection escaped = System.Text.RegularExpressions.Regex.Matches(sIn, sStart + "(.*?)" + sEnd, System.Text.RegularExpressions.RegexOptions.Singleline);
                // With no match, indexing the empty collection throws and the catch returns null,
                // so callers must tell null (no match) from "" (an empty span).
                return escaped[0].Groups[1].Value;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reports only whether Pattern can be parsed and run against sTest: any outcome of the
        /// match, found or not, returns true, while an invalid pattern or a null argument returns
        /// false.
        /// </summary>
        public static bool RegexValid(string sTest, string Pattern, RegexOptions r = RegexOptions.IgnoreCase)
        {
            try
            {
                Match M = Regex.Match(sTest, Pattern, r);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Maps null to "" and anything else to its ToString text; DBNull.Value also gives "",
        /// since its ToString is empty.
        /// </summary>
        public static string NullToEmpty(Object obj)
        {
            if (obj == null)
            {
                return "";
            }
            else
            {
                return obj.ToString();
            }
        }

        /// <summary> 
        /// Get database results into datatable, using supplied connection string.
        /// Now checks for "(LocalDB)",'(LocalDB)' for AttachDBFile syntax; general :.+:
        /// Cancels out AttachDBFile syntax; DataSource detected as sqlserver according to location of : and "(
        /// </summary>
        /// 
        public static DataTable GetFromDB(string connectionString, string queryString, ref string exception)
        {
            // Returns the loaded table on success; on any caught failure it returns null and puts
            // the exception message in exception.
            DataTable dt = new DataTable("Results");
            // VistaDB queries never open a connection of their own. They run on the shared
            // LocalConnectionVDB when the string matches it, and on the shared
            // NetworkConnectionVDB in every other case.
            if (Common.IsVistaConnection(connectionString))
            {
                try
                {

                    // Single quotes become double quotes before the comparison, so "Data
                    // Source='C:\db.vdb'" matches a local connection stored as "Data
                    // Source="C:\db.vdb""; any other difference in text sends the query to the
                    // network connection.
                    if (connectionString.Replace("'", "\"") == Global.Common.LocalConnectionVDB.ConnectionString)
                    {

                        using (VistaDBCommand command = new VistaDBCommand(queryString, LocalConnectionVDB))
                        {
                            // Opens the shared LocalConnectionVDB or NetworkConnectionVDB unless it
                            // is open. The using block disposes only the command, not the shared
                            // connection.
                            if (command.Connection.State != ConnectionState.Open) command.Connection.Open();
                            command.CommandTimeout = GetTimeout();
                            using (VistaDBDataReader reader = command.ExecuteReader())
                            {
                                dt.Load(reader);
                            }
                            command.Dispose();
                            return dt;
                        }
                    }
                    else
                    {
                        // The shared network connection is opened here if needed and is left open
                        // after the query for later callers.
                        using (VistaDBCommand command = new VistaDBCommand(queryString, NetworkConnectionVDB))
                        {
                            if (command.Connection.State != ConnectionState.Open) command.Connection.Open();
                            command.CommandTimeout = GetTimeout();
                            command.ExecuteNonQuery();
                            using (VistaDBDataReader reader = command.ExecuteReader())
                            {
                                dt.Load(reader);
                            }
                            command.Dispose();
                            return dt;
                        }
                    }
                }
                catch (Exception Ex)
                {
                    exception = Ex.Message;
                    return null;
                }
            }
            else
            {
                // SQL Server queries get a private connection on each call, which the using block
                // disposes; the try also covers Open, so a bad string or an unreachable server
                // gives null and the message.
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand(queryString, connection))
                    {
                        try
                        {
                            command.Connection.Open();
                            command.CommandTimeout = GetTimeout();
                            command.ExecuteNonQuery();
                            command.ExecuteNonQuery();
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                dt.Load(reader);
                            }
                            connection.Close();
                            return dt;
                        }
                        catch (Exception Ex)
                        {
                            exception = Ex.Message;
                            connection.Close();
                            return null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs queryString on a connection the caller owns: it is opened here only when its state
        /// is Closed, and it is left open afterwards.
        /// </summary>
        public static DataTable GetFromDB(ref VistaDBConnection connection, string queryString, ref string exception)
        {
            DataTable dt = new DataTable("Results");
            if (connection.State == ConnectionState.Closed) connection.Open();
            using (VistaDBCommand command = new VistaDBCommand(queryString, connection))
            {
                try
                {
                    command.CommandTimeout = GetTimeout();
                    command.ExecuteNonQuery();
                    using (VistaDBDataReader reader = command.ExecuteReader())
                    {
                        dt.Load(reader);
                    }
                    command.Dispose();
                    return dt;
                }
                catch (Exception Ex)
                {
                    // Failures while executing set exception and return null; a failure of the
                    // Open call above is outside the try and propagates.
                    exception = Ex.Message;
                    return null;
                }
            }
        }

        /// <summary>
        /// Same contract as the VistaDB overload: it opens a Closed connection, leaves it open, and
        /// returns null with exception set when the query fails.
        /// </summary>
        public static DataTable GetFromDB(ref SqlConnection connection, string queryString, ref string exception)
        {
            DataTable dt = new DataTable("Results");
            if (connection.State == ConnectionState.Closed) connection.Open();
            using (SqlCommand command = new SqlCommand(queryString, connection))
            {
                try
                {
                    command.CommandTimeout = GetTimeout();
                    command.ExecuteNonQuery();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        dt.Load(reader);
                    }
                    command.Dispose();
                    return dt;
                }
                catch (Exception Ex)
                {
                    exception = Ex.Message;
                    return null;
                }
            }
        }

        /// <summary>
        /// Always uses SQL Server whatever IsVistaConnection would say, with a private connection
        /// on each call that the using blocks dispose; any failure, including in Open, gives null
        /// and the message in exception.
        /// </summary>
        public static DataTable GetFromSqlServerDB(string connectionString, string queryString, ref string exception)
        {
            DataTable dt = new DataTable("Results");
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(queryString, connection))
                {
                    try
                    {
                        command.Connection.Open();
                        command.CommandTimeout = GetTimeout();
                        command.ExecuteNonQuery();
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            dt.Load(reader);
                        }
                        connection.Close();
                        return dt;
                    }
                    catch (Exception Ex)
                    {
                        exception = Ex.Message;
                        connection.Close();
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Using supplied connection string. for INSERT, UPDATE or DELETE
        /// </summary>
        /// 
        public static bool RunQuery(ref VistaDBConnection connection, string queryString, ref string exception)
        {
            // Returns false on success and true on failure. The connection must already be open:
            // no Open is attempted, and a closed connection makes ExecuteNonQuery throw, which is
            // reported as failure.
            using (VistaDBCommand command = new VistaDBCommand(queryString, connection))
            {
                try
                {

                    command.ExecuteNonQuery();
                    command.Dispose();
                    return false;
                }
                catch (Exception Ex)
                {
                    exception = Ex.Message;
                    return true;
                }
            }

        }

        /// <summary>
        /// Same inverted result as the VistaDB overload: false means the statement ran, true means
        /// exception holds the error text.
        /// </summary>
        public static bool RunQuery(ref SqlConnection connection, string queryString, ref string exception)
        {
            using (SqlCommand command = new SqlCommand(queryString, connection))
            {
                try
                {
                    command.ExecuteNonQuery();
                    command.Dispose();
                    return false;
                }
                catch (Exception Ex) {
                exception = Ex.Message;
                    return true;
                }
            }
        }


        /// <summary>
        /// Reads one Configuration value by Name, and answers from the process-wide ConfigVDB cache
        /// once that cache holds anything.
        /// </summary>
        public static string GetConfig(ref VistaDBConnection connection, string ConfigName)
        {
            // Once the cache is filled the database is not consulted again: a name missing from it
            // makes First throw and returns "", and later changes to the table are not seen.
            if (ConfigVDB.Count > 0)
            {
                try
                {
                    string res = ConfigVDB.Where(kvp => kvp.Key == ConfigName).First().Value;
                    return res;
                }
                catch
                {
                    return "";
                }
            }
            string sOut = "";
            if (connection.State == ConnectionState.Closed) connection.Open();
            // The first call loads every Name/Value row into ConfigVDB and then still queries the
            // requested name directly; a failed load leaves the cache empty, so the next call
            // tries again.
            if (ConfigVDB.Count == 0)
            {
                string exception = "";
                DataTable dtConfigs = GetFromDB(ref connection, "Select [Name],[Value] from Configuration", ref exception);
                if (dtConfigs != null)
                {
                    foreach (DataRow row in dtConfigs.Rows)
                    {
                        ConfigVDB.Add(row[0].ToString(), row[1].ToString());
                    }
                }
            }
            VistaDBCommand cmdReg = new VistaDBCommand("Select [Value] from Configuration where [Name] = @Name", connection);
            cmdReg.Parameters.AddWithValue("@Name", ConfigName);
            // ExecuteScalar saves wading through a full IVistaDBDataReader        
            try
            {
                // ExecuteScalar returns null when no row has that Name, and the resulting
                // NullReferenceException gives ""; a NULL Value comes back as DBNull, whose text
                // is "".
                sOut = cmdReg.ExecuteScalar().ToString();
                cmdReg.Dispose();
                return sOut;
            }
            catch
            {
                return "";
            }
            finally
            {
                if (cmdReg != null) cmdReg.Dispose();
            }
        }

        public static string GetConfig(ref SqlConnection connection, string ConfigName)
        {
            string sOut = "";
            try
            {
                // Same caching as the VistaDB overload but with ConfigSQL; here the whole body
                // sits inside a try whose catch logs through LogError.
                if (ConfigSQL.Count > 0)
                {
                    try
                    {
                        string res = ConfigSQL.Where(kvp => kvp.Key == ConfigName).First().Value;
                        return res;
                    }
                    catch
                    {
                        return "";
                    }
                }
                if (connection.State == ConnectionState.Closed) connection.Open();
                if (ConfigSQL.Count == 0)
                {
                    string exception = "";
                    // If the load fails, GetFromDB returns null and the foreach throws, so the
                    // outer catch logs the error and returns "".
                    DataTable dtConfigs = GetFromDB(ref connection, "Select [Name],[Value] from Configuration", ref exception);
                    foreach (DataRow row in dtConfigs.Rows)
                    {
                        ConfigSQL.Add(row[0].ToString(), row[1].ToString());
                    }
                }
                SqlCommand cmdReg = new SqlCommand("Select [Value] from Configuration where [Name] = @Name", connection);
                cmdReg.Parameters.AddWithValue("@Name", ConfigName);
                // ExecuteScalar saves wading through a full SQLDataReader
                try
                {
                    sOut = cmdReg.ExecuteScalar().ToString();
                    cmdReg.Dispose();
                    return sOut;
                }
                catch
                {
                    return "";
                }
                finally
                {
                    if (cmdReg != null) cmdReg.Dispose();
                }
            }
            catch (Exception Ex)
            {
                // LogError is called with its default bShowMessage of true, so this failure also
                // shows a message box.
                Common.LogError("GetConfig Error reading" + ConfigName + " using connection " + connection.ConnectionString, Ex);
                return "";
            }
        }

        /// <summary>
        /// Reads one Configuration value from a connection string alone. For VistaDB it uses
        /// ConfigVDB and a shared or private connection; for SQL Server it opens a fresh
        /// connection.
        /// </summary>
        public static string GetConfig(string sConnectionString, string ConfigName, bool bNewConnection = false)
        {
            string sOut = "";
            try
            {
                // An empty string returns "" at once; sFileName is the database path or source
                // that GetDbFromConnection parses from the string.
                if (sConnectionString == "") return "";
                string sFileName = GetDbFromConnection(sConnectionString);
                if (IsVistaConnection(sConnectionString))
                {
                    // For VistaDB a non-empty ConfigVDB answers on its own, as in the ref
                    // overload.
                    if (ConfigVDB.Count > 0)
                    {
                        try
                        {
                            string res = ConfigVDB.Where(kvp => kvp.Key == ConfigName).First().Value;
                            return res;
                        }
                        catch
                        {
                            return "";
                        }
                    }
                else
                {
                    // This branch is the else of the cache check above; a database file that does
                    // not exist returns "" without logging.
                    if (File.Exists(sFileName) == false)
                        return "";
                    VistaDBConnection connection = new VistaDBConnection();
                    // bNewConnection makes a private connection that is disposed after the
                    // read. Otherwise the shared local or network connection is reused
                    // and left open.
                    if (bNewConnection)
                    {
                        try
                        {
                            connection.ConnectionString = sConnectionString;
                        }
                        catch (Exception Ex)
                        {
                            LogError("GetConfig connection create error", Ex, "Connection string = " + sConnectionString);
                            return "";
                        }
                    }
                    else
                    {
                        string sDb = GetDbFromConnection(sConnectionString);
                        string sDbLocal = GetDbFromConnection(Common.LocalConnectionVDB.ConnectionString);
                        string sDbNetwork = GetDbFromConnection(Common.NetworkConnectionVDB.ConnectionString);
                        // The string is matched to a shared connection by comparing parsed file
                        // names, so quoting differences between the strings do not matter here.
                        if (sFileName == sDbLocal || sDb == sDbLocal)
                        {
                            connection = Common.LocalConnectionVDB;
                        }
                        else
				    {
                            if (sFileName == sDbNetwork || sDb == sDbNetwork)
                            {
                                connection = Common.NetworkConnectionVDB;}
                            else
                            {
                                // With no match the error is logged, but execution goes on with
                                // the new VistaDBConnection that has no connection string set.
                                var Ex = new Exception("Vista DB connection string  in '" + sConnectionString + "' is not the same as Local Vista DB in string '" + Common.LocalConnectionVDB.ConnectionString + "' or Network Vista DB in '" + Common.NetworkConnectionVDB.ConnectionString + "'");
                                Common.LogError("GetConfig Error", Ex);
                            }
                        }
                    }
                    // A shared connection is opened if closed and then left open; with
                    // bNewConnection the private one is disposed in finally.
                    if (connection.State == ConnectionState.Closed) connection.Open();
                    if (ConfigVDB.Count == 0)
                    {
                        string exception = "";
                        // The cache is filled through the string overload of GetFromDB, which
                        // picks a shared connection by comparing sConnectionString with the local
                        // connection string rather than using connection.
                        DataTable dtConfigs = GetFromDB(sConnectionString, "Select [Name],[Value] from Configuration", ref exception);
                        if (dtConfigs != null)
                        {
                            foreach (DataRow row in dtConfigs.Rows)
                            {
                                ConfigVDB.Add(row[0].ToString(), row[1].ToString());
                            }
                        }
                    }
                    VistaDBCommand cmdReg = new VistaDBCommand("Select [Value] from Configuration where [Name] = @Name", connection);
                    cmdReg.Parameters.AddWithValue("@Name", ConfigName);
                    // ExecuteScalar saves wading through a full IVistaDBDataReader        
                    try
                    {
                        sOut = cmdReg.ExecuteScalar().ToString();
                        if (bNewConnection) connection.Dispose();
                        return sOut;
                    }
                    catch
                    {
                        return "";
                    }
                    finally
                    {
                        if (cmdReg != null) cmdReg.Dispose();
                        if (bNewConnection) connection.Dispose();
                    }
                }
            }
                else
                {
                    // On SQL Server a fresh connection is always opened and disposed after the
                    // read.
                    SqlConnection connection = new SqlConnection();
                    try
                    {
                        // A bad string or a failed Open is logged with the string as the event and
                        // returns "".
                        connection.ConnectionString = sConnectionString;
                        connection.Open();
                    }
                    catch (Exception Ex)
                    {
                        LogError("GetConfig connection create error", Ex, "Connection string = " + sConnectionString);
                        return "";
                    }
                    // On SQL Server ConfigSQL is filled here but not read, so every call queries
                    // the database over its private connection, which is disposed in finally.
                    if (ConfigSQL.Count == 0)
                    {
                        string exception = "";
                        // GetFromDB opens its own connection for this load; a null result makes
                        // the foreach throw, and the outer catch logs that.
                        DataTable dtConfigs = GetFromDB(sConnectionString, "Select [Name],[Value] from Configuration", ref exception);
                        foreach (DataRow row in dtConfigs.Rows)
                        {
                            ConfigSQL.Add(row[0].ToString(), row[1].ToString());
                        }
                    }
                    SqlCommand cmdReg = new SqlCommand("Select [Value] from Configuration where [Name] = @Name", connection);
                    cmdReg.Parameters.AddWithValue("@Name", ConfigName);
                    // ExecuteScalar saves wading through a full SQLDataReader
                    try
                    {
                        // As above, a missing Name makes ExecuteScalar return null and the call
                        // return "".
                        sOut = cmdReg.ExecuteScalar().ToString();
                        connection.Dispose();
                        return sOut;
                    }
                    catch
                    {
                        return "";
                    }
                    finally
                    {
                        if (cmdReg != null) cmdReg.Dispose();
                        connection.Dispose();
                    }
                }
            }
            catch (Exception Ex)
            {
                // Any other failure is logged, with a message box by default, and returns "".
                LogError("GetConfig error", Ex);
                return "";
            }
        }
        /// <summary>
        /// Return a filename based on the connection form Local Database or Network Database
        /// </summary>
        /// <param name="sConn"></param>
        /// <returns></returns>
        public static String GetDbFromConnection(String sConn)
        {
            string sFile = "";
            // The result is the last quoted value in sConn, or else the text after the first 12
            // characters; an empty string returns "".
            if (sConn == "") return sFile;
            string pattern4 = "'.*?'";
            // Instantiate the regular expression object.
            Regex r4 = new Regex(pattern4);
            // Match the regular expression pattern against a text string.
            sConn = sConn.Replace("''", "XXXXY");
            MatchCollection m4 = r4.Matches(sConn);
            // Each match overwrites sFile, so the last single-quoted value wins, e.g. "Data
            // Source='C:\data\a.vdb'" gives C:\data\a.vdb with its quotes removed.
            foreach (object m in m4)
            {
                sFile = (m.ToString().Substring(1, m.ToString().Length - 2));
            }
            // Double-quoted values are tried only when there is no single-quoted one, again
            // keeping the last.
            if (sFile == "")
            {
                string pattern = "\".*?\"";
                // Instantiate the regular expression object.
                Regex r = new Regex(pattern);
                // Match the regular expression pattern against a text string.
                MatchCollection m = r.Matches(sConn);
                foreach (object ma in m)
                {
                    sFile = (ma.ToString().Substring(1, ma.ToString().Length - 2));
                }
            }
            if (sFile == "")
            {
                // An unquoted string is taken to start with "Data Source=", so "Data
                // Source=C:\a.vdb" gives C:\a.vdb; an unquoted string shorter than 12 characters
                // makes Substring throw.
                sFile = sConn.Substring(12); //"Data Source=".Length;
            }
            return sFile.Replace("XXXXY", "''");
        }

        public static String GetAbsolutePath(String relativePath, String basePath)
        {
            // A null relativePath gives null; a non-null basePath is itself resolved against the
            // current directory before use.
            if (relativePath == null) return null;
            if (basePath == null)
                basePath = Path.GetFullPath("."); // quick way of getting current working directory
            else
                basePath = GetAbsolutePath(basePath, null); // to be REALLY sure ;)
            String path;

            // specific for windows paths starting on \ - they need the drive added to them.
            // I constructed this piece like this for possible Mono support.
            if (!Path.IsPathRooted(relativePath) || "\\".Equals(Path.GetPathRoot(relativePath)))
            {
                // Reached for relative paths and for paths rooted only at a bare backslash. A
                // leading separator is resolved against the drive of basePath, e.g. "\x" with base
                // "C:\a" gives "C:\x", while "b" gives "C:\a\b".
                if (relativePath.StartsWith(Path.DirectorySeparatorChar.ToString()))
                    path = Path.Combine(Path.GetPathRoot(basePath), relativePath.TrimStart(Path.DirectorySeparatorChar));
                else
                    path = Path.Combine(basePath, relativePath);
            }
            else
                path = relativePath;

            // resolves any internal "..\" to get the true full path.
            return Path.GetFullPath(path);
        }
    }
}
