/*
 * Shared helpers that check and show license status, issue a one-time demo license, report file
 * and local database sizes, record Windows shares in a LocalShares table, scale grid columns for
 * screen DPI, find Outlook folders by path, show local folders as share paths, and upgrade the
 * database schema step by step. The database methods come in VistaDB and SQL Server forms, picked
 * either by IsVistaConnection on a connection string or by which connection type is passed in.
 * License data is an encrypted string of semicolon-separated fields. SetDemoLic writes that string
 * and AddExpiryDate splits it again in the same field order. SetDPIScale fills the shared DPIScale
 * value that SetDGColwidths reads, so it must run first for widths to change. Many methods catch
 * exceptions and log them through Common.LogError, or return an empty string, instead of throwing.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Data;
using System.Globalization;
using VistaDB;
using VistaDB.Provider;
using log4net;
using System.IO;
using System.Web.UI;
using System.Data.SqlClient;
using Excel = Microsoft.Office.Interop.Excel;
using Outlook = Microsoft.Office.Interop.Outlook;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data.Common;
using System.Web;
using System.Net.Mail;
using System.ComponentModel;
using System.Management;


namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Appends the days left to lblStatus and may show the BuyLicense dialog when expiry or a
        /// usage limit is near. For a SetTags demo it also replaces any earlier demo note with the
        /// current tag count.
        /// </summary>
        static public void AddExpiryDate(Label lblStatus)
        {
            try
            {
                string[] results = null;
                DateTime ExpiryDate = DateTime.Now;
                SimplerAES crypto = new SimplerAES();
                // The decrypted key splits on ';'. Field 0 is the license type (for example
                // "Demo") and field 1 is an expiry date written in en-GB format.
                string status = crypto.DecryptFromUrl(Common.GetConfig(Common.sEnvNetwork, "SetTagsLicenseKey", false));
                results = status.Split(';');
                string licType = "";
                licType = results[0];
                string sdate = "";

                // This check runs before any date is parsed. If the short date pattern does not
                // start with m, M, d or D, the label gets an instruction and the method ends
                // without showing days or a dialog.
                string DateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;

                if (!DateFormat.StartsWith("m") && !DateFormat.StartsWith("M") && !DateFormat.StartsWith("d") && !DateFormat.StartsWith("D"))
                {
                    lblStatus.Text = "System short date format must start with eithe m, M, d or D. Change Date format via control Panel-> Region";
                    return;
                }
              
                    // A non-empty LicenseExpiryDate setting takes priority over the date stored
                    // inside the key.
                    if (Common.GetConfig(Common.sEnvNetwork, "LicenseExpiryDate", false) == "")
                    {
                        // GetUpperBound is the field count minus one. A key with one field or
                        // three fields has no usable date, so the method returns. Any other count
                        // parses field 1. For example, the five fields written by SetDemoLic give
                        // 4 and reach the default case.
                        switch (results.GetUpperBound(0))
                        {
                            case 0:
                                return ; //no date
                               
                            case 2:
                                return ;
                            default:
                                    ExpiryDate = Convert.ToDateTime(results[1], new CultureInfo("en-GB")); sdate = results[1];break;
                                }
                        
                    }
                    else
                    {
                        sdate = Common.GetConfig(Common.sEnvNetwork, "LicenseExpiryDate", false);
                        // en-GB puts the day before the month, which matches the format SetDemoLic
                        // uses when it writes the date.
                        ExpiryDate = DateTime.Parse(sdate, new CultureInfo("en-GB"), System.Globalization.DateTimeStyles.None);
                       

                }



            
                // Every path that reaches here has set ExpiryDate from a parsed date, because the
                // switch cases without a date return early.
                TimeSpan delta = ExpiryDate - DateTime.Now;
                // Convert.ToInt32 rounds to the nearest whole day (ties to even) instead of
                // truncating. So 4.6 days left counts as 5 and 4.4 counts as 4, and a date already
                // past gives zero or a negative number.
                int delta_days = Convert.ToInt32(delta.TotalDays);

                // Outside SetTags, the limit and the count come from the shared iMaxUsers and
                // iUserCount values.
                int MaxUsers = iMaxUsers;
                int UserCount = iUserCount;

                if (IsSetTags())
                {
                    // For SetTags the count is the number of UserLog rows with TagAction 'Add
                    // Selected'. Only a Demo license gets a real cap; any other type gets
                    // 10000000, which in practice never triggers the warning.
                    UserCount = RecordsInTable(sEnv, "UserLog", " where TagAction = 'Add Selected'", "" ,true,false);
                    if(licType =="Demo" ) MaxUsers = iDemoMaxTagsOrCaptions;   else MaxUsers = 10000000;
                }


                    // A warning is built when fewer than 5 days remain or the count is within 5 of
                    // the limit. For example, with MaxUsers 25, a count of 20 or more triggers it.
                    if (delta_days < 5 || (UserCount) >= MaxUsers - 5)
                    {
                    
                    string licfor = "Caption Pro ";
                     if (IsSetTags()) licfor = "SetTags ";
                   bool bDateMessage = false;

                             // The count sentence is added for Caption Pro, and for SetTags only
                             // on a Demo license. The flag records whether " and " is needed
                             // before the date sentence.
                             if (UserCount >= MaxUsers - 5)
                             {
          
                         if (!IsSetTags())
                         {
                                if (UserCount == MaxUsers)  licfor += "caption count of " + iUserCount + "  has reached license limit of " + MaxUsers;
                                else licfor += "caption count of " + UserCount + " is about to exceed license limit of " + MaxUsers;

                                bDateMessage = true;
                                      }   
                         else {
                             if (licType == "Demo")
                             {
                                 if (UserCount == MaxUsers) licfor += UserCount + "  has reached Demo license limit of " + MaxUsers; else licfor += "files tagged count of " + UserCount + "  is about to reach Demo license limit of " + MaxUsers;
                                 bDateMessage = true;
                             }
                         }               
                     }
                    

                    // The expiry sentence is always added, so a warning caused only by the count
                    // still states the remaining days or that the license has expired.
                    if (delta_days <= 0)
                    {
                        if (bDateMessage) licfor += " and ";
                        licfor += "License  has expired!";
                    }
                    else
                    {
                        if (bDateMessage) licfor += " and ";
                        licfor += "License expires in " + delta_days + " days!";
                            
                        
                    }

                    licfor += ". Click Buy License to obtain a new license.";

                        // The dialog is suppressed when bBuyLicenseShown is set. This method reads
                        // that flag but never sets it.
                        if (!bBuyLicenseShown)
                        {
                            BuyLicense bl = new BuyLicense(licfor);
                            bl.ShowDialog();
                        }
                
                }
                // The search for "days to expiry" stops repeated calls from adding the day count
                // twice. The 100000 bound hides the count for dates very far ahead.
                if (lblStatus.Text.IndexOf("days to expiry") == -1)
                {
                    if (delta_days < 100000)
                    lblStatus.Text = lblStatus.Text + " " + delta_days + " days to expiry";
                }

                // The same UserLog count as above is taken again here, because this block runs
                // whether or not the warning branch was entered.
                int TagCount = RecordsInTable(Common.sEnv, "UserLog", " where TagAction = 'Add Selected'", "", true, false);

                if (results[0] == "Demo" && Common.CallingProgram=="SetTags" && IsSetTags())
                {
                    // Text from ". Demo license" onward is cut off and rebuilt, so each call
                    // replaces the demo note instead of adding another. The day count sits before
                    // that marker and is kept.
                    int iDotStart = lblStatus.Text.IndexOf(". Demo license"); //remove any prior added demo stuff
                    if (iDotStart == -1) iDotStart = lblStatus.Text.Length;

                    // Once the count goes above iDemoMaxTagsOrCaptions, the label says the limit
                    // was exceeded. Otherwise it shows both the limit and the current count.
                    if (TagCount > iDemoMaxTagsOrCaptions)
                    {
                        lblStatus.Text = lblStatus.Text.Substring(0, iDotStart) + ". Demo license limit of " + iDemoMaxTagsOrCaptions + " tags applied exceeded.";

                    }
                    else
                    {
                        lblStatus.Text = lblStatus.Text.Substring(0, iDotStart) + ". Demo license limit = " + iDemoMaxTagsOrCaptions + " tags applied. " + TagCount + " tags applied.";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged here, such as a key with too few fields or a date that
                // cannot be parsed. The label keeps whatever text had been written before the
                // failure.
                Common.LogError("AddExpiryDate", ex, "", "Error", true,-1,null,null);
            }
        }

        /// <summary>
        /// Issues a demo license only if the current user has no marker key under HKCU
        /// Software\Classes. On the first call it creates the marker and stores an encrypted 30-day
        /// demo key in configuration as CallingProgram + "LicenseKey", then returns that key. On
        /// later calls it shows an error, writes the same text to lblStatus and returns "".
        /// </summary>
        static public string SetDemoLic(ref VistaDBConnection VDBConnection ,ref SqlConnection SQLConnection , ref Label lblStatus )
        {
            // The marker extension depends on the calling program and on IsSetTags, so each
            // product has its own one-time demo marker.
            string sDemoExt = ".kkkkkk";

            switch (CallingProgram)
            {
                case "SetTags":
                    if (IsSetTags()) sDemoExt = ".jjjjjj"; else sDemoExt = ".llllll";
                    break;
            }

            // OpenSubKey returns null when the key is absent. Only that case issues a license, and
            // the existing-key case goes to the else branch.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Classes\\" + sDemoExt);

            if (rk == null)
            {

            if (!CallingArgsPresent())
            {

            }

            // The parent key is opened writable so CreateSubKey can add the marker. Once the
            // marker exists, any later call finds it and refuses a second demo.
            RegistryKey rkroot = Registry.CurrentUser.OpenSubKey("Software\\Classes", true);

            RegistryKey newkey = rkroot.CreateSubKey(sDemoExt);

            SimplerAES crypto = new SimplerAES();
            string sProg = CallingProgram;
            if (bCaptionPro) sProg = "CaptionPro";
            // The user limit defaults to "2" and becomes "25" for CaptionPro. The type code is "8"
            // only when CallingProgram is "SetTags" and IsSetTags is true.
            string maxUsers="2";
            if (bCaptionPro) maxUsers = "25";

            string licType="2";
            if (CallingProgram == "SetTags" && IsSetTags()) licType="8";
 

            // The plain text has five fields: Demo;expiry;maxUsers;licType;program. The expiry is
            // 30 days ahead, formatted with the en-GB culture that AddExpiryDate parses back.
            string status = crypto.EncryptToUrl("Demo;" + DateTime.Now.AddDays(30).ToString(CultureInfo.CreateSpecificCulture("en-GB")) + ";" + maxUsers + ";" + licType + ";"+sProg);


            // An empty SQL Server connection string means the local VistaDB database is in use, so
            // the key is saved through that connection instead.
            if (SQLConnection.ConnectionString=="")
            {
                Common.SetConfig(ref VDBConnection,CallingProgram +  "LicenseKey", status, false);
            }
            else
            {
                Common.SetConfig(ref SQLConnection, CallingProgram + "LicenseKey", status,false);
            }

                return status;
            }
            else
            {
                // This branch runs whenever the marker already exists, whether the earlier demo
                // has expired or not.
                string lblCaption = "Demo period expired or 2nd demo license requested. Obtain and install license key to use "+CallingProgram;
                ShowUserError(lblCaption, "License Not Valid");
                lblStatus.Text = lblCaption;
                return ""; 
            }
        }


        /// <summary>
        /// Returns the file size in megabytes (1048576 bytes) with at most one decimal place. For
        /// example, 1572864 bytes gives "1.5" and 1048576 gives "1". A missing file or a bad path
        /// makes Length throw, and the method returns "".
        /// </summary>
        static public string GetFileSizeMBytes(string sPath)
        {
            try
            {
                FileInfo f = new FileInfo(sPath);
                return (f.Length / 1048576.00).ToString("0.#");
            }
            catch
            {
                return "";
            }
        }

        static public string GetVistaDBSize()
        {
            try
            {
                // ToString on a missing LocalConnection value throws and ends in the catch, so the
                // result is "".
                string sConnString = AppNameKey.GetValue("LocalConnection").ToString();
                // Only a VistaDB connection has a file to measure. Its path is the text between
                // "Data Source='" and the next quote, and a SQL Server connection gives "".
                if (IsVistaConnection(sConnString))
                {
                    string path = TextBetween(sConnString, "Data Source='", "'");
                    if (path != null)

                    {
                        return "Local DB Size = " + GetFileSizeMBytes(path) + " MBytes";
                    }
                    else
                    {
                        return "";
                    }

                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }


        /// <summary>
        /// Reads the shares on a machine through WMI and rebuilds the LocalShares table from them.
        /// Each share whose path was marked [Use] = 1 before the rebuild keeps that mark, and the
        /// method returns the shares it found. An empty ipaddress means the local machine.
        /// Credentials are attached only when username or password is non-empty.
        /// </summary>
        static public List<ShareDetails> ListShares(ref VistaDBConnection connection, string ipaddress = "", string username = "", string password = "")
        {
            List<ShareDetails> Sharedetails = new List<ShareDetails>();
            string sErrorArea = "";
            try
            {
                if (connection.State == System.Data.ConnectionState.Closed)
                {
                    // A closed connection is opened here and left open for the caller.
                    connection.Open();
                }

                ConnectionOptions connectionOptions = new ConnectionOptions();
                if ((username + password) != "")
                {
                    connectionOptions.Impersonation = System.Management.ImpersonationLevel.Impersonate;
                    connectionOptions.Username = username;
                    connectionOptions.Password = password;
                }
                if (ipaddress == "")
                    ipaddress = System.Environment.MachineName;
                ManagementScope mgmtScope = new ManagementScope(@"\\" + ipaddress + @"\root\cimv2");

                mgmtScope.Options = connectionOptions;


                //-----------------------------------
                //Get Shares previous marked as useable and insert into list

                DataTable templocalsharelist = Common.GetFromDB(ref connection, "Select LocalPath from LocalShares where [Use] = 1", ref sErrorArea);
                // The marked paths must be read before the delete below, because the delete
                // removes the only record of which shares were in use.
                List<string> Sharelistprior = new List<string>();

                foreach (DataRow dr in templocalsharelist.Rows)
                {
                    // Marks are matched by LocalPath, not by share name. List.Contains compares
                    // exactly and with case, so a path whose case changes loses its mark.
                    Sharelistprior.Add(dr[0].ToString());
                }

                //-----------------------------------
                //truncate table and now get latest list of shares


                VistaDBCommand del = new VistaDBCommand();
                del.CommandText = "Delete from LocalShares";
                del.Connection = connection;
                // If an error happens after this delete, the catch leaves LocalShares holding only
                // the rows inserted so far.
                del.ExecuteNonQuery();

                // One parameterised insert is prepared once and reused for every share, with only
                // the parameter values changing.
                VistaDBCommand com = new VistaDBCommand("Insert Into LocalShares (ShareName,LocalPath,[Use]) Values (@ShareName,@LocalPath,@Use)");
                com.Connection = connection;
                com.Parameters.Add("@ShareName", VistaDBType.NVarChar, 500);
                com.Parameters.Add("@LocalPath", VistaDBType.NVarChar, 500);
                com.Parameters.Add("@Use", VistaDBType.Bit);

                SelectQuery query = new SelectQuery("select * from win32_share");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(mgmtScope, query))
                {
                    ManagementObjectCollection shares = searcher.Get();


                    foreach (ManagementObject share in shares)
                    {
                        Console.WriteLine("{0}", share["Name"] + " " + share["Path"]);
                        // The returned list gains each share before its row is inserted. If an
                        // exception stops the loop, the caller still gets the shares collected up
                        // to that point.
                        Sharedetails.Add(new ShareDetails { ShareName = share["Name"].ToString(), LocalPath = share["Path"].ToString() });

                        com.Parameters["@ShareName"].Value = share["Name"].ToString();
                        com.Parameters["@LocalPath"].Value = share["Path"].ToString();
                        if (Sharelistprior.Contains(share["Path"].ToString()))
                        {
                            com.Parameters["@Use"].Value = 1;

                        }
                        else
                        {
                            com.Parameters["@Use"].Value = 0;

                        }
                        com.ExecuteNonQuery();





                    }
                }



            }
            catch (Exception ex)
            {
                Common.LogError("ListShares", ex, sErrorArea, "Error",true,-1,null,null);
            }
            return Sharedetails;
        }

        /// <summary>
        /// Follows the same steps as the VistaDB overload, using SQL Server types. Here LocalPath
        /// is read by column name, and the WMI scope is built after the prior marks are read.
        /// </summary>
        static public List<ShareDetails> ListShares(ref SqlConnection connection, string ipaddress = "", string username = "", string password = "")
        {
            List<ShareDetails> Sharedetails = new List<ShareDetails>();
            string sErrorArea = "";
            try
            {
                if (connection.State == System.Data.ConnectionState.Closed)
                {
                    connection.Open();
                }

                ConnectionOptions connectionOptions = new ConnectionOptions();
                if ((username + password) != "")
                {
                    connectionOptions.Impersonation = System.Management.ImpersonationLevel.Impersonate;
                    connectionOptions.Username = username;
                    connectionOptions.Password = password;
                }
                if (ipaddress == "")
                    ipaddress = System.Environment.MachineName;


                //-----------------------------------
                //Get Shares previous marked as useable and insert into list

                DataTable templocalsharelist = Common.GetFromDB(ref connection, "Select LocalPath from LocalShares where [Use] = 1", ref sErrorArea);
                // As in the VistaDB form, the paths marked in use are saved before the table is
                // cleared below, so their marks can be carried into the new rows.
                List<string> Sharelistprior = new List<string>();

                foreach (DataRow dr in templocalsharelist.Rows)
                {
                    Sharelistprior.Add(dr.Field<string>("LocalPath").ToString());
                }

                ManagementScope mgmtScope = new ManagementScope(@"\\" + ipaddress + @"\root\cimv2");

                mgmtScope.Options = connectionOptions;


                //-----------------------------------
                //truncate table and now get latest list of shares


                SqlCommand del = new SqlCommand();
                del.CommandText = "Delete from LocalShares";
                del.Connection = connection;
                del.ExecuteNonQuery();

                SqlCommand com = new SqlCommand("Insert Into LocalShares (ShareName,LocalPath,[Use]) Values (@ShareName,@LocalPath,@Use)");
                com.Connection = connection;
                com.Parameters.Add("@ShareName", SqlDbType.NVarChar, 500);
                com.Parameters.Add("@LocalPath", SqlDbType.NVarChar, 500);
                com.Parameters.Add("@Use", SqlDbType.Bit);

                SelectQuery query = new SelectQuery("select * from win32_share");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(mgmtScope, query))
                {
                    ManagementObjectCollection shares = searcher.Get();


                    foreach (ManagementObject share in shares)
                    {
                        Console.WriteLine("{0}", share["Name"] + " " + share["Path"]);
                        Sharedetails.Add(new ShareDetails { ShareName = share["Name"].ToString(), LocalPath = share["Path"].ToString() });

                        com.Parameters["@ShareName"].Value = share["Name"].ToString();
                        com.Parameters["@LocalPath"].Value = share["Path"].ToString();
                        if (Sharelistprior.Contains(share["Path"].ToString()))
                        {
                            com.Parameters["@Use"].Value = 1;

                        }
                        else
                        {
                            com.Parameters["@Use"].Value = 0;

                        }
                        com.ExecuteNonQuery();





                    }
                }



            }
            catch (Exception ex)
            {
                Common.LogError("ListShares", ex, sErrorArea, "Error",true,-1,null,null);
            }
            return Sharedetails;
        }

        /// <summary>
        /// Multiplies each column width by DPIScale and rounds. Each call scales again, so calling
        /// it twice at 1.25 takes 100 to 125 and then to 156.
        /// </summary>
        static public void SetDGColwidths(DataGridView dg)
        {
            foreach (DataGridViewColumn dgcol in dg.Columns)
            {
                dgcol.Width = Convert.ToInt32(dgcol.Width * DPIScale);
            }
        }

        /// <summary>
        /// Divides the AppliedDPI value by 120, so 120 DPI gives 1.0, 144 gives 1.2 and 96 gives
        /// 0.8. If the key or value cannot be read, the error is logged and DPIScale keeps its
        /// previous value.
        /// </summary>
        static public void SetDPIScale()
        {
            try
            {
                string kname = "Control Panel\\Desktop\\WindowMetrics";
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(kname, false);
                int DPI = Convert.ToInt32(rk.GetValue("AppliedDPI"));

                DPIScale = DPI / 120d;
            }
            catch (Exception ex)
            {
                Common.LogError("Failed to scale DPI value to current display value",ex,"","Error",true, -1, null, null);
            }
        }

        /// <summary>
        /// Walks a backslash-separated path from a top-level Outlook store down through its
        /// subfolders. For example, "\\Mailbox\Inbox\Projects" becomes the parts Mailbox, Inbox and
        /// Projects. It returns the last folder reached, or null if any lookup gives null or the
        /// outer code throws.
        /// </summary>
        static public Outlook.Folder GetFolder(Outlook.Application App, string folderPath)
        {
            Outlook.Folder folder;
            string backSlash = @"\";
            try
            {
                // Remove leading "\\"
                if (folderPath.StartsWith(@"\\"))
                {
                    folderPath = folderPath.Remove(0, 2);
                }
                // Split the folder path into component parts
                string[] folders = folderPath.Split(backSlash.ToCharArray());
                // Assign first folder
                folder = App.Session.Folders[folders[0]] as Outlook.Folder;
                // When the first part matches no top-level folder, the loop is skipped and null is
                // returned as is.
                if (folder != null)
                {
                    // Walk the folder path to return the
                    // specified subfolder, if it exists
                    for (int i = 1; i <= folders.GetUpperBound(0); i++)
                    {
                        logger.Debug("Folderpath element " + i + "  = " + folders[i]);
                        Outlook.Folders subFolders = folder.Folders;
                     
                            try
                            {
                            folder = subFolders[folders[i]] as 	Outlook.Folder;
                            // A null from the subfolder lookup is logged with the loop index, and
                            // the walk stops there with null.
                            if (folder == null)
                            {
                                Exception ex = new Exception();
                                Common.LogError("Error Getting Email folder", ex, "Subfolders session :" + subFolders.Session.ToString() + " i = " + i.ToString(), "Error",false);
                                return null;
                            }
                        }
                            catch
                        {

                        }


                       
                        
                    }
                }
                return folder;
            }
            catch (Exception ex)
            {
                Common.LogError("Error Getting Email folder", ex, "FolderPath = " + folderPath, "Error",false);

                return null;
            }
        }

        /// <summary>
        /// Only the first Shares row whose LocalPath is sFolder or a folder above it is used. A path that
        /// matches no row is returned unchanged.
        /// </summary>
        public static string ShowAsShare(string sFolder)
        {
            //If sFolder is in the Shares list then show it as //InvocationHost/Sharename/rest of path
            // but only if it's shared (e.g. one of the configured folders)
            string sRetString = sFolder;
            string LocalPath;

            // Shares is a shared table that needs LocalPath and ShareName columns. The row order
            // decides the result when one LocalPath sits inside another.
            foreach (DataRow dr in Shares.Rows)
            {
                LocalPath = dr.Field<string>("LocalPath");

                // Matching the path followed by a backslash stops C:\Database from matching a
                // LocalPath of C:\Data. Both tests are case-sensitive.
                if (sFolder == LocalPath || sFolder.IndexOf(LocalPath + @"\") == 0)
                {
                    // The rest of the path keeps its separator after LocalPath. For example,
                    // LocalPath C:\Data with share Docs turns C:\Data\a.txt into
                    // \\<NetworkMachineName>\Docs\a.txt, and C:\Data into \\<NetworkMachineName>\Docs.
                    sRetString = @"\\" + Common.NetworkMachineName + @"\" + dr.Field<string>("ShareName") + sFolder.Substring(LocalPath.Length);
                    return sRetString;
                }
            }
            return sRetString;
        }


        /// <summary>
        /// Returns true only when the value's text equals "true" with any casing, such as "True" or
        /// "TRUE". Values like "1" or "yes", and anything IsObjNullOrEmpty accepts, give false.
        /// </summary>
        public static bool TestRegKeyValTrue(object RegKeyVal)
        {
            if (IsObjNullOrEmpty(RegKeyVal))
            {
                return false;
            }
            else
            {
                if (RegKeyVal.ToString().ToLower() == "true")
                {
                    return true;
                }
                else
                { return false; }
            }
        }

        /// <summary>
        /// Adds descending indexes on Files.Modified and on GatherTime with Modified, and recreates
        /// GatherTime_Index as descending. Here sFile is a file path for VistaDB and a full
        /// connection string for SQL Server.
        /// </summary>
        private static void ChangeDB10to11(string sFile, string NewVer)
        {
            try
            {
                if (Common.IsVistaConnection(sFile))
                {
                    using (VistaDBCommand scom = new VistaDBCommand())
                    {
                        using VistaDBConnection conn = new VistaDBConnection("Data Source='" + sFile + "'");
                        conn.Open();
                        scom.Connection = conn;


                        // In the VistaDB branch the statements are not guarded one by one. The
                        // first failure skips the rest and goes to the outer catch.
                        scom.CommandText = "CREATE INDEX IX_Files_Modified ON Files (Modified Desc)";
                        scom.ExecuteNonQuery();

                        // The old index must be dropped before it can be created again, because
                        // the new index reuses the name GatherTime_Index.
                        scom.CommandText = "DROP INDEX GatherTime_Index ON Files";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "CREATE INDEX GatherTime_Index ON Files (GatherTime Desc)";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "CREATE INDEX IX_Files_GatherTime_Modified ON Files (GatherTime Desc, Modified Desc)";
                        scom.ExecuteNonQuery();

                        conn.Dispose();
                    }
                }
                else
                {
                    using (SqlCommand scom = new SqlCommand())
                    {
                        SqlConnection conn = new SqlConnection(sFile);
                        conn.Open();
                        scom.Connection = conn;

                        // In the SQL Server branch each statement has its own empty catch, so each
                        // one runs even if an earlier one fails. For example, if IX_Files_Modified
                        // already exists, the drop and re-create still run.
                        try
                        {
                            scom.CommandText = "CREATE INDEX IX_Files_Modified ON dbo.Files (Modified Desc)";
                            scom.ExecuteNonQuery();
                        }
                        catch
                        {
                        }

                        try
                        {
                            scom.CommandText = "DROP INDEX GatherTime_Index ON dbo.Files";
                            scom.ExecuteNonQuery();
                        }
                        catch
                        {
                        }

                        try
                        {
                            scom.CommandText = "CREATE INDEX GatherTime_Index ON dbo.Files (GatherTime Desc)";
                            scom.ExecuteNonQuery();
                        }
                        catch
                        {
                        }

                        try
                        {
                            scom.CommandText = "CREATE INDEX IX_Files_GatherTime_Modified ON dbo.Files (GatherTime Desc, Modified Desc)";
                            scom.ExecuteNonQuery();
                        }
                        catch
                        {
                        }

                        conn.Dispose();
                    }

                }
            }
            catch (Exception ex)
            {
                Common.LogError("ChangeDB10to11",ex,"","Error",true,-1,null,null);
            }
        }

        /// <summary>
        /// Widens TEXTREGEX FIND and REPLACE to NVARCHAR(500), then writes NewVer to the DBVersion
        /// row of Configuration.
        /// </summary>
        private static void ChangeDB11to12(string sFile, string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBCommand scom = new VistaDBCommand())
                    {
                        VistaDBConnection conn = new VistaDBConnection("Data Source='" + sFile + "'");
                        conn.Open();
                        scom.Connection = conn;

                        scom.CommandText = "ALTER TABLE TEXTREGEX ALTER COLUMN [FIND] NVARCHAR(500)";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "ALTER TABLE TEXTREGEX ALTER COLUMN [REPLACE] NVARCHAR(500)";
                        scom.ExecuteNonQuery();

                        // The version is written last. If an ALTER throws, this update is skipped
                        // and DBVersion keeps its old value.
                        scom.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        scom.Parameters.Add("@NewVer", VistaDBType.NVarChar, 500);
                        scom.Parameters["@NewVer"].Value = NewVer;
                        scom.ExecuteNonQuery();

                        conn.Dispose();
                    }
                }
                else
                {
                    using (SqlCommand scom = new SqlCommand())
                    {
                        SqlConnection conn = new SqlConnection(sFile);
                        conn.Open();
                        scom.Connection = conn;

                        scom.CommandText = "ALTER TABLE TEXTREGEX ALTER COLUMN [FIND] NVARCHAR(500)";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "ALTER TABLE TEXTREGEX ALTER COLUMN [REPLACE] NVARCHAR(500)";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        scom.Parameters.AddWithValue("@NewVer", NewVer);
                        scom.ExecuteNonQuery();

                        conn.Dispose();
                    }

                }
            }
            catch (Exception ex)
            {
                Common.LogError("ChangeDB11to12",ex,"","Error",true,-1,null,null);
            }
        }

        /// <summary>
        /// Adds nullable AUTHOR and LASTEDITEDBY columns to FILES and redefines vwFiles to include
        /// them, then records NewVer as DBVersion.
        /// </summary>
        private static void ChangeDB12to13(string sFile, string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBCommand scom = new VistaDBCommand())
                    {
                        VistaDBConnection conn = new VistaDBConnection("Data Source='" + sFile + "'");
                        conn.Open();
                        scom.Connection = conn;

                        // ALTER TABLE ADD fails if the column already exists. Running this step
                        // again on an upgraded database stops here, and the outer catch logs the
                        // error.
                        scom.CommandText = "ALTER TABLE FILES ADD [AUTHOR] NVARCHAR(500) NULL";
                        scom.ExecuteNonQuery();
                        scom.CommandText = "ALTER TABLE FILES ADD [LASTEDITEDBY] NVARCHAR(500) NULL";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "Alter View vwFiles as SELECT  dbo.Files.ID, dbo.Folders.FolderName, dbo.Files.Name, dbo.Files.Ext, dbo.Files.Modified, dbo.Files.OLEWordCount, dbo.Files.Keywords, dbo.Files.Autosummary, dbo.Files.VectorWordCount, dbo.Files.GatherTime, dbo.Files.FullPath, dbo.Files.DateProcessed, dbo.Files.TextContent, dbo.Files.KeywordsText, dbo.Files.OutlookEntryID, dbo.Files.Tags, dbo.Files.RunID, dbo.Files.Author,dbo.Files.LastEditedBy FROM  dbo.Files INNER JOIN   dbo.Folders ON dbo.Files.FolderID = dbo.Folders.FolderID ORDER BY dbo.Files.GatherTime DESC, dbo.Files.Modified DESC";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        scom.Parameters.Add("@NewVer", VistaDBType.NVarChar, 500);
                        scom.Parameters["@NewVer"].Value = NewVer;
                        scom.ExecuteNonQuery();

                        conn.Dispose();
                    }
                }
                else
                {
                    using (SqlCommand scom = new SqlCommand())
                    {
                        SqlConnection conn = new SqlConnection(sFile);
                        conn.Open();
                        scom.Connection = conn;

                        scom.CommandText = "ALTER TABLE FILES ADD [AUTHOR] NVARCHAR(500) NULL";
                        scom.ExecuteNonQuery();
                        scom.CommandText = "ALTER TABLE FILES ADD [LASTEDITEDBY] NVARCHAR(500) NULL";
                        scom.ExecuteNonQuery();

                        // SQL Server rejects ORDER BY in a view unless TOP is present. TOP (100)
                        // PERCENT lets the same ordering be kept, which the VistaDB form above
                        // writes without TOP.
                        scom.CommandText = "Alter View vwFiles as SELECT  TOP (100) PERCENT dbo.Files.ID, dbo.Folders.FolderName, dbo.Files.Name, dbo.Files.Ext, dbo.Files.Modified, dbo.Files.OLEWordCount, dbo.Files.Keywords, dbo.Files.Autosummary, dbo.Files.VectorWordCount, dbo.Files.GatherTime, dbo.Files.FullPath, dbo.Files.DateProcessed, dbo.Files.TextContent, dbo.Files.KeywordsText, dbo.Files.OutlookEntryID, dbo.Files.Tags, dbo.Files.RunID, dbo.Files.Author,dbo.Files.LastEditedBy FROM  dbo.Files INNER JOIN   dbo.Folders ON dbo.Files.FolderID = dbo.Folders.FolderID ORDER BY dbo.Files.GatherTime DESC, dbo.Files.Modified DESC";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        scom.Parameters.AddWithValue("@NewVer", NewVer);
                        scom.ExecuteNonQuery();

                       conn.Dispose();
                   }

                }
            }
            catch (Exception ex)
            {
                Common.LogError("ChangeDB12to13 - DB = "+sFile, ex, "", "Error", true,-1,null,null);
            }
        }

        /// <summary>
        /// Adds nullable EDRMSCopied and EDRMSCopyRate INT columns to both SOURCEIndexes and
        /// RunLog, then records NewVer as DBVersion.
        /// </summary>
        private static void ChangeDB14to15(string sFile, string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBCommand scom = new VistaDBCommand())
                    {
                        VistaDBConnection conn = new VistaDBConnection("Data Source='" + sFile + "'");
                        conn.Open();
                        scom.Connection = conn;

                        // The four ALTERs run in order with no guard. A failure partway leaves the
                        // earlier columns added and the version unchanged.
                        scom.CommandText = "ALTER TABLE SOURCEIndexes ADD [EDRMSCopied] INT NULL";
                        scom.ExecuteNonQuery();
                        scom.CommandText = "ALTER TABLE SOURCEIndexes ADD [EDRMSCopyRate] INT NULL";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "ALTER TABLE RunLog ADD [EDRMSCopied] INT NULL";
                        scom.ExecuteNonQuery();
                        scom.CommandText = "ALTER TABLE RunLog ADD [EDRMSCopyRate] INT NULL";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        scom.Parameters.Add("@NewVer", VistaDBType.NVarChar, 500);
                        scom.Parameters["@NewVer"].Value = NewVer;
                        scom.ExecuteNonQuery();

                        conn.Dispose();
                    }
                }
                else
                {
                    using (SqlCommand scom = new SqlCommand())
                    {
                        SqlConnection conn = new SqlConnection(sFile);
                        conn.Open();
                        scom.Connection = conn;

                        scom.CommandText = "ALTER TABLE SOURCEIndexes ADD [EDRMSCopied] INT NULL";
                        scom.ExecuteNonQuery();
                        scom.CommandText = "ALTER TABLE SOURCEIndexes ADD [EDRMSCopyRate] INT NULL";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "ALTER TABLE RunLog ADD [EDRMSCopied] INT NULL";
                        scom.ExecuteNonQuery();
                        scom.CommandText = "ALTER TABLE RunLog ADD [EDRMSCopyRate] INT NULL";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        scom.Parameters.AddWithValue("@NewVer", NewVer);
                        scom.ExecuteNonQuery();

                        conn.Dispose();
                    }

                }
            }
            catch (Exception ex)
            {
                Common.LogError("ChangeDB14to15",ex,"","Error",true, -1, null, null);
            }
        }

        /// <summary>
        /// Adds a nullable FLOAT TextExtractDuration column to Files, then records NewVer as
        /// DBVersion. The version update is skipped if the ALTER fails.
        /// </summary>
        private static void ChangeDB15to16(string sFile, string NewVer)
        {
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (VistaDBCommand scom = new VistaDBCommand())
                    {
                        using VistaDBConnection conn = new VistaDBConnection("Data Source='" + sFile + "'");
                        conn.Open();
                        scom.Connection = conn;

                        scom.CommandText = "ALTER TABLE Files ADD [TextExtractDuration] FLOAT NULL";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        scom.Parameters.Add("@NewVer", VistaDBType.NVarChar, 500);
                        scom.Parameters["@NewVer"].Value = NewVer;
                        scom.ExecuteNonQuery();

                        conn.Dispose();
                    }
                }
                else
                {
                    using (SqlCommand scom = new SqlCommand())
                    {
                        // Here sFile is used directly as the SQL Server connection string, not as
                        // a file path.
                        SqlConnection conn = new SqlConnection(sFile);
                        conn.Open();
                        scom.Connection = conn;

                        scom.CommandText = "ALTER TABLE Files ADD [TextExtractDuration] FLOAT NULL";
                        scom.ExecuteNonQuery();

                        scom.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        scom.Parameters.AddWithValue("@NewVer", NewVer);
                        scom.ExecuteNonQuery();

                        conn.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogError("ChangeDB15to16",ex,"","Error",true,-1,null,null);
            }
        }
    }
}
