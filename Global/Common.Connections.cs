using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using Microsoft.Win32;
using System.Linq;
using VistaDB.Provider;
using System.IO.Compression;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Microsoft.VisualBasic;

namespace Global
{
	public static partial class Common
	{
		public static void SetConnections()
		{
			// A missing or empty LocalConnection value is what marks a first run. Any stored value
			// skips database creation entirely.
			object Connection = AppNameKey.GetValue("LocalConnection");
			string[] SoftwarePath = new string[1];
			object oSoftwareDir = RegistryTools.GetSetting("FindAlike", "ExeDir", SoftwarePath);
			var sDBPath = ToStringArray(oSoftwareDir)[0] + "\\FindAlike.vdb5";

            // If no local connection registery key, create one for the first time and set the connections.
            // Although written to use one or two connections, this version onwards uses only local connection.
            if (IsObjNullOrEmpty(Connection))
			{
				// If I can't open the database, give up and exit.
				if (CreateFindAlikeDB(sDBPath)) return;
				// The file path is wrapped in single quotes. SetDBConnection2 later takes the path
				// back out from between those quotes.
				Connection = "Data Source='" + sDBPath + "'";
				
				sEnv = Connection.ToString();
				LocalConnectionVDB.ConnectionString = sEnv;
                if (LocalConnectionVDB.State == ConnectionState.Open) LocalConnectionVDB.Close();
                LocalConnectionVDB.Open();
				bLocalVista = true;
				// The registry is only written after the open has succeeded. If the open throws,
				// the next start is treated as a first run again.
				AppNameKey.SetValue("LocalConnection", Connection);
				// On startup of this version, test the connection, alert user and then continue.
				if (!TestConnection(Connection.ToString() + dbLogin))
				{
					string s1 = "Local database connection '" + Connection.ToString() + "' failed. Check that the local database connection on license screen is correct and that local database is created and accessible.";
					MessageBox.Show(s1, "Local database connection failed");
				}
				else
				{
					string s1 = "License OK. Using default  local database at " + Connection;
					var objNetworkConnection = AppNameKey.GetValue("NetworkConnection");
					if (IsObjNullOrEmpty(objNetworkConnection) )
					{
						objNetworkConnection = "Data Source='" + sDBPath + "'";
						sEnvNetwork = objNetworkConnection.ToString();
						AppNameKey.SetValue("NetworkConnection", objNetworkConnection);
						NetworkConnectionVDB.ConnectionString = sEnv;
                        if (NetworkConnectionVDB.State == ConnectionState.Open) NetworkConnectionVDB.Close();
                        NetworkConnectionVDB.Open();
                        s1 = "Using default database at " + Connection + " for local and network connections.";
					}
					// bNetworkVista is set only here or in the later branch. If neither runs, it
					// keeps whatever value it had before.
					if (IsVistaConnection(objNetworkConnection.ToString())) bNetworkVista = true;
					MessageBox.Show(s1, "Using default database connection(s). ");
				}
			}
			else
			{
				if (IsVistaConnection(Connection.ToString()))
				{
					bLocalVista = true;
				}
				else
				{
					bLocalVista = false;
					Connection = MakeStringEndWith(Connection.ToString(), ";");
				}
				bool res = false;
				int cnt = 0;
				do
				{
					// dbLogin is appended only for the test. The registry string is used without
					// it afterwards.
					res = TestConnection(Connection + dbLogin);
					cnt++;
					// The 5 s sleep runs even after a successful test. Startup always waits at
					// least 5 s, and up to 20 s over 4 attempts.
					System.Threading.Thread.Sleep(5000);
				} while (cnt < 4 && !res);

				if (!res)
				{
					string s1 = "Local database connection '" + Connection.ToString() + "' failed. Check that the local database connection on license screen is correct and that local database is created and accessible.";
					MessageBox.Show(s1, "Local database connection failed");
				}
				else
				{
					// Must set sEnv here with current login info.
					sEnv = AppNameKey.GetValue("LocalConnection").ToString();
					if (IsVistaConnection(sEnv))
					{
						bLocalVista = true;
                        LocalConnectionVDB.ConnectionString = sEnv;
                        if (LocalConnectionVDB.State == ConnectionState.Open) LocalConnectionVDB.Close();
                        LocalConnectionVDB.Open();
                    }
					else
					{
						LocalConnection.ConnectionString = sEnv;
                        if (LocalConnection.State == ConnectionState.Open ) LocalConnection.Close();
                        LocalConnection.Open();
                    }

					// Throws if NetworkConnection is missing from the registry. On first run it is
					// written on the default path.
					sEnvNetwork = AppNameKey.GetValue("NetworkConnection").ToString();
					if (IsVistaConnection(sEnvNetwork))
					{
						bNetworkVista = true;
                        NetworkConnectionVDB.ConnectionString = sEnvNetwork;
                        if (NetworkConnectionVDB.State == ConnectionState.Open) NetworkConnectionVDB.Close();
                        NetworkConnectionVDB.Open();
                    }
					else
					{
						NetworkConnection.ConnectionString = sEnvNetwork;
                        if (NetworkConnection.State == ConnectionState.Open) NetworkConnection.Close();
                        NetworkConnection.Open();
                    }
				}
			}

		}

		public static void SetDBConnection2(Label lblStatus)
		{
			// Set connection will as in all cases except where .vdb is installed in users PC where it will be MS SQL
			if (IsVistaConnection(sEnv)) LocalConnectionVDB = new VistaDBConnection(sEnv); else LocalConnection = new SqlConnection(sEnv);
			if (IsVistaConnection(sEnvNetwork))
			{
				NetworkConnectionVDB =new  VistaDBConnection(sEnvNetwork);
				// An empty value means no license key is stored. A demo key is generated and saved
				// to the network database.
				if (GetConfig(ref NetworkConnectionVDB, "SetTagsLicenseKey") == "")
				{
					// set active license key to demo if none exists
					string s1 = SetDemoLic(ref NetworkConnectionVDB, ref NetworkConnection, ref lblStatus);
					SetConfig(sEnvNetwork, "SetTagsLicenseKey", s1, false);
				}
			}
			else
			{
				NetworkConnection = new SqlConnection(sEnvNetwork);
				if (GetConfig(ref NetworkConnection, "SetTagsLicenseKey") == "")
				{
					// set active license key to demo if none exists
					string s1 = SetDemoLic(ref NetworkConnectionVDB, ref NetworkConnection, ref lblStatus);
					SetConfig(sEnvNetwork, "SetTagsLicenseKey", s1, false);
				}
			}

			string DBVersionExisting = "";
			string DBVersionRequired = Common.DBVersion;

			if (bLocalVista) DBVersionExisting = GetConfig(ref LocalConnectionVDB, "DBVersion");
			else DBVersionExisting = GetConfig(ref LocalConnection, "DBVersion");

			string DBFilePath = "";
			if (bLocalVista)
			{
				// For VistaDB, TransformDB needs the file path, not the connection string. On an
				// empty result the error is only logged and the upgrade still runs with "".
				DBFilePath = GetDbFromConnection(sEnv);
				if (DBFilePath == "") 
					{
					// log the exception
					Exception ex1 = new Exception("Failed to extract file from connection string " + sEnv);
					Common.LogError("SetDBConnection2", ex1);
					}
			}
			else DBFilePath = sEnv;
			lblStatus.Text = "Updating Local DB..";
			// The local schema is upgraded before the network one. When both strings are
			// identical, the database is upgraded only once.
			TransformDB(DBFilePath, DBVersionExisting, DBVersionRequired);

			if (sEnv != sEnvNetwork)
			{
				if (bNetworkVista) DBVersionExisting = GetConfig(ref NetworkConnectionVDB, "DBVersion");
				else DBVersionExisting = GetConfig(ref NetworkConnection, "DBVersion");

				if (bNetworkVista)
				{
					// The match is greedy, so the path runs from the first quote to the last. If
					// nothing matches, DBFilePath keeps the local path.
					Regex reNwVx = new Regex(@"'(.*)'");
					Match reNetworkMatch = reNwVx.Match(sEnvNetwork);
					if (reNetworkMatch.Success) DBFilePath = reNetworkMatch.Groups[1].Value;
				}
				else DBFilePath = sEnvNetwork;

				lblStatus.Text = "Updating Network DB..";
				TransformDB(DBFilePath, DBVersionExisting, DBVersionRequired);
			}
		}

		private static int GetDesktopNetworkUsers()
		{
			int iRet = 0;
			// Starts at 1 and is not reset for each drive. A drive without a readable license file
			// repeats the previous drive's count, and iRet becomes the largest count seen.
			int iUserCount = 1;

			try
			{
				string sMacAddress = GetMACAddress();
                //Get network drives = typically mapping to root directory on host PC
		        DriveInfo[] allDrives = DriveInfo.GetDrives();
				foreach (DriveInfo d in allDrives)
				{
					bool bFoundDesktop = false;
					// Besides true network drives, the drive letter stored under
					// NetworkLetterDrive is also treated as shared, so a local drive can be
					// included.
					if (d.DriveType == DriveType.Network || d.Name == Common.NullToEmpty(Common.AppNameKey.GetValue("NetworkLetterDrive")))
					{
                        //Find shared network drive root directory
                        List<string> folders = new List<string>(Directory.EnumerateDirectories(d.Name));
                    
					    foreach ( string folder in folders)
					    {
						    //Don't process host directory - "Desktop" endsWith host keyword.
						    if (folder == d.Name + "Desktop")
						    {
							    bFoundDesktop = true;
							    break;
						    }
					    }
						//Not the host folder and "NetworkLicense" file exists - ie others host have loaded the FindAlike app.
						if (!bFoundDesktop)
						{
                        
							// Gives "Z:\.NetworkLicense" at the root of the shared drive.
							string sLicenseFile = d.Name + ".NetworkLicense";
							//Network location has NetworkLicense file which lists user PC macAddresses
							if (File.Exists(sLicenseFile))
							{
								try
								{
                                    string[] sLines = File.ReadAllLines(sLicenseFile);
                                    //Check if this PCs macAddress is in the file
                                    bool bFoundUser = false;
									foreach (string s in sLines)
									{
										if (s == sMacAddress) bFoundUser = true;
									}
                                    //This user is recorded in the NetworkLicense file and use file to count current users
									if (bFoundUser) iUserCount = sLines.GetUpperBound(0) + 1;
									else
									{
                                        //Write the PCs macAddress to NetworkLicense file shared with ther host users
                                        string sTxt = Environment.NewLine + GetMACAddress();
                                        File.AppendAllText(sLicenseFile, sTxt);
										// Uses the line count from before the append, so a newly
										// added machine is not counted until the next check.
										iUserCount = sLines.GetUpperBound(0) + 1;
                                    }
								}
								catch { } //Just ignore if file was read while another client was writing to it.
							}
							//First host/client has used the app and the NetworkLicense file is added to the directory
							else
							{
								//Ignore failures in case file is already being updated by another user and is locked.
								try
								{
									using (StreamWriter swLic = File.CreateText(sLicenseFile))
									{
								    	swLic.WriteLine(sMacAddress);
									}
									//Hide the file - may mean the file get left behind
									File.SetAttributes(sLicenseFile, File.GetAttributes(sLicenseFile) |  FileAttributes.Hidden | FileAttributes.System);
									iUserCount=1; //Start a count of users
								}
								catch	{ } //Just ignore if file was read while another client was writing to it.
							}
						}
					}
					if (iUserCount > iRet) iRet = iUserCount;
				}
				return iRet;
			}
			catch
			{
				return iRet;
			}
		}
		

		public static string CheckLicense(string sLicenseKey, string connection, ref Label lblStatus, ref Dictionary<string, string> LicenseDetails, string sUser = "")
		{
			try
			{
				LicenseDetails.Clear();
				SimplerAES sTest = new SimplerAES();
				string sDecrypt = sTest.DecryptFromUrl(sLicenseKey);
				string[] sDeets = sDecrypt.Split(';');
				string sExpiryDate = null;
				string sMaxUsers = null;

				// GetUpperBound is the field count minus one. A key with no ';' gives 0, and a
				// three-field key gives 2, which is refused as lacking the application name.
				switch (sDeets.GetUpperBound(0))
				{
					case 0:
						return "Invalid license key " + sLicenseKey + ":" + sDecrypt;
					case 2:	//Version 1.0 license key missing license type indicator
							//Return message that bad key is that all reports user license key version 1.1/.2 requiring single or network.
						return "License key does not include application name. Obtain new key from Lantatia Consulting.";
					// Version 1.1 license key == Company;Expiry Date;Max users;LicenseType,Desktop or Network
					// Version 1.2 with caption option license key == Company;Expiry Date;Max users;LicenseType,Desktop or Network, CallingProgram
					// Version 1.3 added watermark fott text colour  == Company;Expiry Date;Max users;LicenseType,Desktop or Network, CallingProgram, Fitterm - watermark - Colour name
					// Each extra is to allow backward compatibility
					// Company;ExpiryDate;MaximumUsers; LicenseTypeIndicator (Single Application, Desktop, Network); Application Name; watermark to display
					default:

						LicenseDetails.Add("Company", sDeets[0]);
						sExpiryDate = sDeets[1];
						if (sUser != "")
						{
							// For a named user, the key's own expiry is replaced by 60 days after
							// that user's first caption, as worked out by GetCaptionDate.
							sExpiryDate = GetCaptionDate(connection, sUser); //just means Caption Pro's are legacy licences no really expired
							sDeets[1] = sExpiryDate;
						}
						// When writing command line, for network access, expiry dates > 01 - Jan - 2100 was stored but issues with SQL date format.
						// Use command line detection to implement expiry adjustment if needed.
						if (Common.CallingArgs == null && DateTime.Parse(sExpiryDate, new System.Globalization.CultureInfo("en-GB"), System.Globalization.DateTimeStyles.None) > DateTime.Parse("1-Jan-2100", new System.Globalization.CultureInfo("en-GB"), System.Globalization.DateTimeStyles.None))
						{
							//Temp code assuming old license state;  expired with date ddmmyyyy and written to a VistaDB ok. Convert with segregation of date / time
							//Must be dd / mm / yyyy format code to convert
							try
							{
                                // Expiry date in format dd/mm/yyyy
                                DateTime dt2 = DateTime.ParseExact(sExpiryDate, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture);

                                // 1,000,000 days is about 2,738 years. This pulls a far-future
                                // expiry back, and the next line adds one year on top.
                                dt2 = dt2.AddDays(-1000000);
								dt2 = dt2.AddYears(1);
								sExpiryDate = dt2.ToString();
							}
							catch
							{
								DateTime dt2 = DateTime.Parse(sExpiryDate, new System.Globalization.CultureInfo("en-GB"), System.Globalization.DateTimeStyles.None);
								dt2 = dt2.AddDays(-1000000);
								dt2 = dt2.AddYears(1);
								sExpiryDate = dt2.ToString();
							}
							sDeets[1] = sExpiryDate;
						}
						LicenseDetails.Add("Expiry Date", sExpiryDate);
						// The expiry actually enforced, which may be adjusted, is written back to
						// the network configuration before any of the checks below run.
						SetConfig(sEnvNetwork, "LicenseExpiryDate", sExpiryDate, true);

						sMaxUsers = sDeets[2];
						if (sUser != "")
						{
							// A named user always gets a limit of 25, whatever the key holds. Both
							// the returned details and sDeets[2] are overwritten so later checks
							// see the same value.
							sMaxUsers = "25"; //Captions pro no longer limited to number of captions - but send to client so file status changes
							sDeets[2] = "25";
						}
						LicenseDetails.Add("Max Users", sMaxUsers);
						// Reports the start of the 24-hour window used when users are counted by
						// recent activity.
						LicenseDetails.Add("Users Since", DateTime.Now.AddDays(-1).ToString());

						//Version 1.1 licenses and up defined license type
						string sLicenseType = "";
						sLicenseType = LookupString(connection, "LicenseTypes", "ID", sDeets[3], "License");
						// Field 3 must be numeric. A non-numeric type throws and is reported by
						// the outer catch as an undecodable key.
						int iLicenseType = Convert.ToInt32(sDeets[3]);

						switch (iLicenseType)
						{
							//Command line access
							case 0:
								if (Common.CallingArgs != null)
								{
									LicenseDetails.Add("Cur Users", "");
									LicenseDetails.Add("LicenseType", sLicenseType);
									LicenseDetails.Add("Application Name", sDeets[4]);
									return "License OK";
								}
								else return "License is for command line operation only.";
                            //Software + Network Version
                            case 1:
							case 2:
								if (sUser == "")
								{
									iUserCount = GetDesktopNetworkUsers();
									iUserCount--; // [User counts start at 1, but iUserCount counts users not including current user.]
								}
								else
								{
									if  (BuildVersion < 14) iUserCount = GetCaptionCount(connection, sUser);
									else
									{
										string Count = GetConfig(sEnv, "CaptionCount", false);
										if (Count == "") iUserCount = 0; else iUserCount = Convert.ToInt32(Count);
									}
								}
								break;
							default:
								iUserCount = GetUserCount(connection);
								break;
						}
						// Thread readings may come in a bit behind actual updates. Using concurrent actions path had smoothest results.
						if (sDeets[4] == "SetTags" )
						{
							iUserCount = ConcurrentUsers();
						}
						LicenseDetails.Add("Cur Users", iUserCount.ToString());

						LicenseDetails.Add("LicenseType", sLicenseType);
						LicenseDetails.Add("Application Name", sDeets[4]);
						//Caption version 1.2 license key. Size == 5 if captionpro
						if (sDeets.GetUpperBound(0) >= 5)
						{
							LicenseDetails.Add("Watermark", sDeets[5]);
						}
						
						//Incompatible license for running software or caption versions
						string s1 = CallingProgram.ToLower();
						if (bCaptionPro)
						{
							if (Common.bCommandLine && IsWebApp()) iUserCount = GetCaptionCount(connection, sLicenseKey);
							else if (sUser == "") iUserCount = GetCaptionCount(connection, Environment.UserName);
							s1 = "captionpro";
						}
						// Some earlier license keys did not update the application name properly.
						string LicensedApplication = sDeets[4].ToLower();
						// An empty application field is treated as FindAlike, so those keys only
						// match when the calling program is findalike.
						if (LicensedApplication == "") LicensedApplication = "findalike";

						if ( LicensedApplication != s1)
						{
							return "License is for a different application - " + sDeets[4];
						}

						if (!IsLicenseDate(sDeets[1]))
						{
							return "Bad license expiry date :'" + sDeets[1] + "'";
						}
						if (!Information.IsNumeric(sDeets[2]))
						{
							return "Bad max user count in license";
						}

						DateTime dt = DateTime.Now;
						DateTime dt3 = DateTime.Now;
						dt = DateTime.Parse(sExpiryDate, new System.Globalization.CultureInfo("en-GB"), System.Globalization.DateTimeStyles.None);

						iMaxUsers = Convert.ToInt32(sMaxUsers);
						// Expiry is compared against the local clock, parsed as en-GB day/month
						// order. For example, 03/04/2030 means 3 April.
						if (dt3 > dt)
						{
							return "License expired on " + sExpiryDate + ". dt1 = " + dt.ToString() + ". dt2 = " + dt3.ToString() + ". Culture = " + System.Globalization.CultureInfo.CurrentCulture.Name + ".";
						}

						// Reaching the limit is already refused. With a maximum of 5, a count of 5
						// fails.
						if (iUserCount >= iMaxUsers)
						{
							if (sUser == "" && !bCaptionPro)
							{
								// Demo allows only one desktop user - may have issues if multiple demo users load multiple network sessions.
								if (iLicenseType == 1) return "Max number of machines for desktop license (" + iUserCount + ") has reached license limit of " + sDeets[2] + ". Purchase additional users for license.";
								else return "Max users over  past 24 hours (" + iUserCount + ") has reached license limit of " + sDeets[2] + ". Purchase additional users for license or wait until user count drops.";
							}
							else
							{
								return "Number of captions applied has reached license limit of " + sMaxUsers + " captions applied. Purchase a new license to add additional captions.";
							}
						}
						//Demo limit enquiry;Demo = 2; DesktopSingle = 1;
						//Don't count Demo ("2") or SetTagsUser when calling program is SetTags
						if (IsSetTags())
						{
							// Counts every 'Add Selected' row in the log, across all users.
							int tagCount = RecordsInTable(sEnv, "UserLog", " where TagAction = 'Add Selected'");
							if (iLicenseType == 2 && CallingProgram == "SetTags")
							{
								if (tagCount > iDemoMaxTagsOrCaptions)
								{
									return "Demo license limit of " + iDemoMaxTagsOrCaptions + " files tagged exceeded.";
								}
								else return "License OK. " + tagCount + " of  Demo license limit of " + iDemoMaxTagsOrCaptions + " files tagged.";
							}
						}
						else // SetCaptions
						{
							string sWhereStr = " where TagAction = 'Add Caption'";
							// Demo restrictions apply to whole system count of tags;
							if (sUser == "")
							{
								if (Common.RecordsInTable(sEnv, "UserLog", sWhereStr) > iDemoMaxTagsOrCaptions)
								{
									if (iLicenseType == 2 && CallingProgram == "SetTags")
									{
										return "Demo license limit of " + iDemoMaxTagsOrCaptions + " captions applied exceeded.";
									}
								}
							}
							else
							{
								// Caption Pro version   == CaptionPro count
								sWhereStr += " and UserName = '" + sUser.Replace("'", "''") + "'";
								if (Common.RecordsInTable(sEnv, "UserLog", sWhereStr) > Convert.ToInt32(sDeets[2]))
								{
									if (CallingProgram == "SetTags")
									{
										return "License limit of " + sDeets[2] + " captions applied exceeded.";
									}
								}
							}
						}
						string sRetString = "License OK";
						if (bCaptionPro && !bCommandLine)
						{
							sRetString = sRetString + ". " + iUserCount + " of " + sMaxUsers + " captions applied.";
						}
						return sRetString;
				}
			}
			catch (Exception ex)
			{
				LogError("Error in CheckLicense decoding license key - check for validity", ex);
				return "Error decoding license key - check for validity";
			}
		}

		public static int ConcurrentUsers()
		{
			// The action log lives in the folder stored as txtFacetFolder. If that setting is
			// empty, this looks for "\Actions.txt" at the current drive root.
			string actionLog = GetConfig(Common.sEnvNetwork, "txtFacetFolder", false);
			actionLog = actionLog + "\\Actions.txt";
			if (!File.Exists(actionLog))
			{
				return 0;
			}
			else
			{
				// Tags caption opert9ion writes unpacked action log - pending installed package release.
				// Values: scanLog.Add(sLic + "\t" + dtLogDate.ToString()); line data foprmat
				StreamReader logReader = null;
				int iTryCount = 0;
				// Each failed open waits 1 s, so a locked log delays the license check by up to
				// about 11 s.
				while (iTryCount <= 10) // Don't abort loop when normal exit requests actionLog File close
				{
					try
					{
						logReader = new StreamReader(actionLog);
					}
					catch 
					{
						// Leave on wait cursor to advertise delays.
						Cursor.Current = Cursors.WaitCursor;
						System.Threading.Thread.Sleep(1000);
						iTryCount++;
						continue;
					}
					break;
				}
				Cursor.Current = Cursors.Default;
				if (iTryCount >= 10)
				{
					MessageBox.Show("Failed to read action log after 10 tries");
					return 0;
				}
					// Write unique licenses with actions log to limit users concurrently rather than queries.
				SimplerAES sEncrypt = new SimplerAES();
				string line = "";
				HashSet<string> counter = new HashSet<string>();
				while ( (line = logReader.ReadLine()) != null)
				{
					//Keep unique users in a list will write stats on duplicate count again licenses during scan
					string licDecrypt = sEncrypt.Decrypt(line);
					string[] licDeets = licDecrypt.Split('\t');
					// The timestamp is parsed with the current culture, so the log must be written
					// and read under the same date format.
					DateTime dt2 = Convert.ToDateTime(licDeets[1]);
					// Only actions from the last 24 hours count. Each license counts once, however
					// many lines it has.
					if (dt2.AddDays(1) >= DateTime.Now) //After a day or closing the log, detach from being counted
					{
						counter.Add(licDeets[0]);
					}
				}
				logReader.Close();
				return counter.Count();
			}
		}

		public static void WriteUserLog(string TagPath = "", string TagString = "", string TagAction = "", string UserName = "", string sIPAddress = "", double FileSize = 0)
		{
			try
			{
				if (bNetworkVista)
				{
					VistaDBConnection NetworkConnection2 = new VistaDBConnection();
					NetworkConnection2.ConnectionString = NetworkConnectionVDB.ConnectionString;
					NetworkConnection2.Open();
					if (UserName == "") UserName = Environment.UserName;
					VistaDBCommand command = new VistaDBCommand("Insert Into  UserLog([UserName],[ActionDate],[TagPath],[TagString],[TagAction],FileOpened,FileSize) Values (@UserName,@ActionDate,@TagPath,@TagString,@TagAction,@FileOpened,@FileSize);", NetworkConnection2);
					command.Parameters.AddWithValue("@UserName", UserName);
					// ActionDate is sent as sortable text, yyyy-MM-dd HH:mm:ss, rather than as a
					// DateTime parameter.
					command.Parameters.AddWithValue("@ActionDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
					command.Parameters.AddWithValue("@TagPath", TagPath);
					command.Parameters.AddWithValue("@TagString", TagString);
					command.Parameters.AddWithValue("@TagAction", TagAction);
					command.Parameters.AddWithValue("@FileOpened", sIPAddress);
					command.Parameters.AddWithValue("@FileSize", FileSize);
					command.ExecuteScalar();
					NetworkConnection2.Dispose();
				}
				else
				{
					SqlConnection NetworkConnection2 = new SqlConnection();
					NetworkConnection2.ConnectionString = NetworkConnection.ConnectionString;
					NetworkConnection2.Open();
					// The SQL Server path stores only four columns and always uses the Windows
					// user name, ignoring UserName and the other arguments.
					SqlCommand command = new SqlCommand("Insert Into  UserLog([UserName],[ActionDate],[TagPath],[TagString]) Values (@UserName,@ActionDate,@TagPath,@TagString);", NetworkConnection2);
					command.Parameters.AddWithValue("@UserName", Environment.UserName);
					command.Parameters.AddWithValue("@ActionDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
					command.Parameters.AddWithValue("@TagPath", TagPath);
					command.Parameters.AddWithValue("@TagString", TagString);
					command.ExecuteScalar();
					NetworkConnection2.Dispose();
				}
			}
			catch (Exception ex)
			{
				if (TagPath != "")
					LogError("WriteUserLog Error", ex, "", "Error", false, -1, Path.GetFileName(TagPath), Path.GetDirectoryName(TagPath));
				else LogError("WriteUserLog Error", ex, "", "Error", false, -1, null, null);
			}
		}

		public static string GetCaptionDate(string connection, string sUser)
		{
			DateTime captionStartDate;
			try
			{
				captionStartDate = DateTime.Now;
				CultureInfo CurrentCultureInfo = CultureInfo.CurrentCulture;
				// Top 1 in ascending order gives the user's first caption. With no rows, the null
				// cast throws and the catch falls back to now plus 60 days.
				string sSQL = "SELECT Top 1 ActionDate FROM UserLog where TagAction = 'Add Caption' AND UserName = @UserName Order by ActionDate";
				if (IsVistaConnection(connection))
				{
					VistaDBConnection conn1 = new VistaDBConnection(connection);
                    conn1.Open();
					VistaDBCommand command1 = new VistaDBCommand();
					command1.CommandType = CommandType.Text;
					command1.CommandText = sSQL;
					command1.Parameters.AddWithValue("@UserName", sUser);
					command1.Connection = conn1;
					captionStartDate = (DateTime)command1.ExecuteScalar();
				}
				else
				{
					SqlConnection conn1 = new SqlConnection(connection);
					conn1.Open();
					SqlCommand command1 = new SqlCommand();
					command1.CommandType = CommandType.Text;
					command1.CommandText = sSQL;
					command1.Parameters.AddWithValue("@UserName", sUser);
					command1.Connection = conn1;
					captionStartDate = (DateTime)command1.ExecuteScalar();
                }
                System.Globalization.CultureInfo.CurrentCulture = CurrentCultureInfo;
                // The caption expiry is 60 days after the first caption. A first caption on 1
                // March gives 30 April.
                DateTime caption = captionStartDate.AddDays(60);
				return caption.ToString();
			}
			catch (Exception)
			{
				captionStartDate = DateTime.Now;
				captionStartDate = captionStartDate.AddDays(60);
				return captionStartDate.ToString();
			}
		}
		public static int GetCaptionCount(string connection, string sUser)
		{
			int iCaptCount = 0;
			
			string sSQL = "SELECT COUNT (Distinct ID) FROM UserLog where TagAction = 'Add Caption' AND UserName = @UserName";
			// CHAR(10) is a line feed. Captions with and without one are counted separately and
			// then summed, which covers all of the user's captions.
			string sLiveSQL = sSQL + " And TagString  Like '%' +  CHAR(10)+ '%'";
			string sDataSQL = sSQL + " And TagString  Not Like '%' + CHAR(10)+ '%'";
			if (IsVistaConnection(connection))
			{
				VistaDBConnection conn1 = new VistaDBConnection(connection);
                conn1.Open();
				VistaDBCommand command1 = new VistaDBCommand();
				command1.CommandType = CommandType.Text;
				command1.CommandText = sDataSQL;
				command1.Parameters.AddWithValue("@UserName", sUser);
				command1.Connection = conn1;
				// COUNT is unboxed as int. The provider must return Int32 here, or the cast throws
				// to the caller.
				iCaptCount = (int)command1.ExecuteScalar();
				command1.CommandText = sLiveSQL;
				iCaptCount = iCaptCount + (int)command1.ExecuteScalar();
			}
			else
			{
				SqlConnection conn1 = new SqlConnection(connection);
				conn1.Open();
				SqlCommand command1 = new SqlCommand();
				command1.CommandType = CommandType.Text;
				command1.CommandText = sDataSQL;
				command1.Parameters.AddWithValue("@UserName", sUser);
				command1.Connection = conn1;
				iCaptCount = (int)command1.ExecuteScalar();
				command1.CommandText = sLiveSQL;
				iCaptCount = iCaptCount + (int)command1.ExecuteScalar();
			}
			return iCaptCount;
		}

		private static int GetUserCount(string connection)
		{
			int iNextCount = 0;
			CultureInfo CurrentCultureInfo = CultureInfo.CurrentCulture;
			// en-US "g" gives month-first short dates, for example 3/4/2030 1:05 PM. The VistaDB
			// path switches to day-first en-GB.
			CultureInfo ci = new CultureInfo("en-US"); // affects only to DateTime formatting.
			if (IsVistaConnection(connection))
			{
				ci = new CultureInfo("en-GB");
				VistaDBConnection conn1 = new VistaDBConnection(connection);
                conn1.Open();
				VistaDBCommand command1 = new VistaDBCommand();
				command1.CommandType = CommandType.Text;
				// Only the VistaDB query filters by application. The SQL Server query counts users
				// of every application.
				command1.CommandText = "SELECT COUNT (Distinct UserName) FROM UserLog where Application = @Application AND ActionDate > @ActionDate";
				command1.Parameters.AddWithValue("@Application", CallingProgram);
				command1.Parameters.AddWithValue("@ActionDate", DateTime.Now.AddDays(-1).ToString("g", ci));
				command1.Connection = conn1;
				iNextCount = (int)command1.ExecuteScalar();
			}
			else
			{
				SqlConnection conn1 = new SqlConnection(connection);
				conn1.Open();
				SqlCommand command1 = new SqlCommand();
				command1.CommandType = CommandType.Text;
				command1.CommandText = "SELECT COUNT (Distinct UserName) FROM UserLog where ActionDate > @ActionDate";
				command1.Parameters.AddWithValue("@ActionDate", DateTime.Now.AddDays(-1).ToString("g", ci));
				command1.Connection = conn1;
				iNextCount = (int)command1.ExecuteScalar();
			}
			System.Globalization.CultureInfo.CurrentCulture = CurrentCultureInfo;
			return iNextCount;
		}

		public static bool TestConnection(string sConn)
		{
			bool ret;
			ret = false;
			try
			{
				if (IsVistaConnection(sConn))
				{
					ret = true;
				}
				// Connection String could omit extra params from app.config
				if (ret)
				{
					using (VistaDBConnection Connection = new VistaDBConnection(sConn))
					{
						Connection.Open();
						Connection.Close();
						return true;
					} //Attempt Connection;
				}
				else
				{
					SqlConnection Connection = new SqlConnection(sConn);
					bool t = QuickSQLConnectionTest(Connection, 10000);
					return t;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static bool TestSQLConnection(ref SqlConnection Connection)
		{
			try
			{
				// Use Connection String rather than open connection string for SQLX packages.
				string sCon = Connection.ConnectionString;
				if (Connection.State == ConnectionState.Open)
				{
					Connection.Close();
				}
				Connection.ConnectionString = sCon;
				
				Connection.Open();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}


		public static bool QuickSQLConnectionTest(SqlConnection conn, int timeout)
		{

			// A connection already in the middle of connecting is reported as working without any
			// test.
			if (conn.State == ConnectionState.Connecting)
			{
				return true;
			}
			// Variables used in the thread
			var sw = System.Diagnostics.Stopwatch.StartNew();
			bool connectSuccess = false;

			if (conn.State == ConnectionState.Open)
			{
				try
				{
					conn.Close();
					conn.Open();
					// CommandTimeout is in seconds, so a timeout of 10000 ms becomes 10 s.
					new SqlCommand("Select Count(*) from Configuration", conn) { CommandTimeout = timeout/1000 } .ExecuteScalar();
				}
				catch (Exception ex)
				{
					if ((ex.Message.IndexOf("connection was forcibly closed by the remote host") != -1))
					{
						// A dropped pooled connection is retried only when it belongs to the
						// network database.
						if (conn.ConnectionString == Common.sEnvNetwork)
						{
							if (TestSQLConnection(ref Common.NetworkConnection)) return true;
						}
					}
					return false;
				}
				return true;
			}

			
			// The stopwatch runs from before the thread starts, so the loop waits for the
			// thread at most until the timeout.
			var t = new System.Threading.Thread(delegate ()
			{
				// Test connection in seperate thread so as to be terminable on timeout.
				try
				{
					conn.Close();
					conn.Open();
					connectSuccess = true;
					sw.Start();
				}
				catch { }
			});
			// A background thread cannot keep the process alive if Open hangs at exit.
			t.IsBackground = true;
			t.Start();
			// Loop until thread terminated or failed (non-logical exception - ie timeout, mapped drive closed....)
			// Shortest network times at 60ms so loop until 1ms - leaves exception handlers active.
			while (timeout > sw.ElapsedMilliseconds)
				if (t.Join(1))
				{
					break;
				}
			if (!connectSuccess)
			{
				return false;
			}
			// Successful connection attempt
			return true;
		}

		static public bool QuickSQLConnectionTest(string sConn, int timeout)
		{
			try
			{
				using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(sConn))
				{
					conn.Open();
					// Attempt dummy command to test for exception as Open() does not notify of errors.
					new SqlCommand("Select Count(*) from Configuration", conn){ CommandTimeout = 5 }.ExecuteScalar();
						conn.Close();
					return true;
				}
			}
			catch { return false;  }

		}

		public static string OpenOutlookItem(string FolderIn, string Subject, DateTime MsgDate)
		{
			string Body = "";
			try
			{
				Microsoft.Office.Interop.Outlook.Application outlook =
				  new Microsoft.Office.Interop.Outlook.Application();
				Microsoft.Office.Interop.Outlook.NameSpace
				 outlookNameSpace = outlook.GetNamespace("MAPI");
				//Iterate through folders looking for FolderIn folder and Subject message
				foreach (Microsoft.Office.Interop.Outlook.MAPIFolder folder in outlookNameSpace.Folders)
				{
					Common.GetFolders(folder, FolderIn, Subject, MsgDate, ref Body);
				}
			}
			catch (Exception ex)
			{
				Common.LogError("OpenOutlookItem", ex);
			}
			return Body;
		}
		// Subfunction to loop through all folders and subfolders to find email to action
		public static void GetFolders(Microsoft.Office.Interop.Outlook.MAPIFolder folder, string FolderIn, string Subject, DateTime MsgDate, ref string Body)
		{
			if (folder.FullFolderPath == FolderIn)
			{
				Microsoft.Office.Interop.Outlook.Items Items = folder.Items;
				Microsoft.Office.Interop.Outlook.MailItem Singleitem = null;
				// Single quotes are doubled so a subject such as It's done still matches.
				string filter = "[Subject] = '" + Subject.Replace("'", "''") + "'";

				bool bFound = false;
				object item = Items.Find(filter); //Bug occurs when where condition uses double quotes- ** SWITCHED TO SINGLE QUOTES pending fix ** http://support.microsoft.com/kb/289582
				while (item != null)
				{
					Singleitem = item as Microsoft.Office.Interop.Outlook.MailItem;
					if (Singleitem != null)
					{
						//Verify timestamp on file;tfrom utc = filesystem time which comes in UTC - outlook is local time and the .net timezone conversion is not . 
						//Using  WMI or an smeared API rather than some sort of formula seems to be the solution. 
						if (Math.Abs((Singleitem.LastModificationTime - TimeZoneInfo.ConvertTimeFromUtc(MsgDate, TimeZoneInfo.Local)).TotalSeconds) <= 1)
						{
							bFound = true;
							Singleitem.Display(System.Reflection.Missing.Value);
							Body = Singleitem.Body;
						}
					}
					item = Items.FindNext();
				}
				if (!bFound)
				{
					// The message appears for each folder whose path matches but has no matching
					// mail.
					MessageBox.Show("No emails found to display matching folder,subject and Modified Date");
				}
			}
			// Recursion continues into subfolders even after a match, so the whole mailbox tree is
			// always walked.
			Microsoft.Office.Interop.Outlook.Folders colFolders = folder.Folders;
			if (colFolders.Count == 0)
			{
				return;
			}
			else
			{
				foreach (Microsoft.Office.Interop.Outlook.MAPIFolder subFolder in colFolders)
				{
					Common.GetFolders(subFolder, FolderIn, Subject, MsgDate, ref Body);
				}
			}
		}
    }
}
