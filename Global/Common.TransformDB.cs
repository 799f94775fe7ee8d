/*
 * Brings the application database schema up from a recorded version to a newer one, on either a
 * VistaDB file or a SQL Server database, and also holds tag validation and insertion plus a few
 * helpers. TransformDB compares the two versions, waits for a VistaDB file to exist, then enters a
 * switch at the old version and falls through every later ChangeDB step by goto case, ending after
 * the step to 3.6. Each step shown here opens its own connection, runs its schema or seed SQL,
 * then writes the new version into the DBVersion row of Configuration, logging rather than
 * rethrowing its errors. AddNewTag calls ValidateTag before inserting, and both depend on shared
 * connection and flag fields of Common.
 */
namespace Global
{
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Web;
    using System.Windows.Forms;
    using ICSharpCode.SharpZipLib.Zip;
    using IFilterTextReader;
    using Microsoft.VisualBasic.CompilerServices;
    using Microsoft.VisualBasic.FileIO;
    using VistaDB.Provider;
    using DocumentFormat.OpenXml.Packaging;
    using File = System.IO.File;

    public static partial class Common
    {
        /// <summary>
        /// Creates the vwFiles2 view, which joins Files to Folders to add the folder name to each
        /// file row, then records NewVer. The TOP 100000 is there because SQL Server rejects ORDER
        /// BY inside a view without TOP; rows are ordered by ID descending, then Modified
        /// descending.
        /// </summary>
        private static void ChangeDB29to30(string sFile, string NewVer)
        {
            try
            {
                string sSQL = @"Create View vwFiles2  As SELECT  TOP 100000 dbo.Files.ID, dbo.Folders.FolderName, dbo.Files.Name, dbo.Files.Ext, dbo.Files.Modified, dbo.Files.OLEWordCount, dbo.Files.Keywords, dbo.Files.Autosummary, dbo.Files.VectorWordCount, dbo.Files.GatherTime, dbo.Files.FullPath, dbo.Files.DateProcessed, dbo.Files.TextContent, dbo.Files.KeywordsText, dbo.Files.OutlookEntryID, dbo.Files.Tags, dbo.Files.RunID, dbo.Files.Author,dbo.Files.LastEditedBy FROM  dbo.Files INNER JOIN   dbo.Folders ON dbo.Files.FolderID = dbo.Folders.FolderID ORDER BY dbo.Files.ID DESC, dbo.Files.Modified DESC;";

                // The backend is chosen from sFile. A VistaDB path is wrapped as Data
                // Source='path', while for SQL Server sFile is itself used as the full connection
                // string.
                if (IsVistaConnection(sFile))
                {
                    using (var cmd = new VistaDBCommand())
                    {
                        using (var conn = new VistaDBConnection(@"Data Source='" + sFile + @"'"))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText = sSQL;
                            cmd.ExecuteNonQuery();

                            // The version row is written only after the schema statement succeeds,
                            // because any exception skips straight to the catch; a failed step
                            // therefore leaves DBVersion at its old value.
                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    using (var cmd = new SqlCommand())
                    {
                        using (var conn = new SqlConnection(sFile))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText = sSQL;
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // The exception is logged and not rethrown, so TransformDB goes on to the next
                // step in its chain.
                LogError("ChangeDB29to30", err, "", "Error", true, -1);
            }
        }

        /// <summary>
        /// Adds a nullable Float column FileSize to UserLog; the same statement is sent to both
        /// backends. If the column already exists the ALTER throws, the error is logged and
        /// DBVersion is not advanced by this step.
        /// </summary>
        private static void ChangeDB30to31(string sFile, string NewVer)
        {
            try
            {
                string sSQL = "ALTER TABLE [UserLog] ADD [FileSize] Float NULL";

                if (IsVistaConnection(sFile))
                {
                    using (var cmd = new VistaDBCommand())
                    {
                        using (var conn = new VistaDBConnection(@"Data Source='" + sFile + @"'"))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText = sSQL;
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    using (var cmd = new SqlCommand())
                    {
                        using (var conn = new SqlConnection(sFile))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText = sSQL;
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LogError("ChangeDB29to30", err, "", "Error", true, -1);
            }
        }

        /// <summary>
        /// Seeds LicenseTypes with the row ID 0, 'Command Line', giving the ID explicitly. A second
        /// run would insert it again or fail, depending on the constraints on LicenseTypes.
        /// </summary>
        private static void ChangeDB31to32(string sFile, string NewVer)
        {
            try
            {
                string sSQL = @"Insert into LicenseTypes ([ID],License) Values (0,'Command Line')";

                if (IsVistaConnection(sFile))
                {
                    using (var cmd = new VistaDBCommand())
                    {
                        using (var conn = new VistaDBConnection("Data Source='" + sFile + "'"))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText = sSQL;
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    using (var cmd = new SqlCommand())
                    {
                        using (var conn = new SqlConnection(sFile))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText = sSQL;
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LogError("ChangeDB29to30", err, "", "Error", true, -1);
            }
        }

        /// <summary>
        /// Gives TagNames.FileCount a default of 0, which needs different syntax on each backend,
        /// so the SQL is chosen inside each branch instead of before it.
        /// </summary>
        private static void ChangeDB32to33(string sFile, string NewVer)
        {
            try
            {
                string sSQL;
                if (IsVistaConnection(sFile))
                {
                    using (var cmd = new VistaDBCommand())
                    {
                        // VistaDB accepts the default as part of an ALTER COLUMN that also
                        // restates the INT type.
                        sSQL = "ALTER TABLE TagNames Alter Column FileCount INT DEFAULT 0;";
                        using (var conn = new VistaDBConnection("Data Source='" + sFile + "'"))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText = sSQL;
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    // SQL Server adds the default as a named constraint, DF_FileCount; the name
                    // must not already exist on the database or the statement fails.
                    sSQL = "ALTER TABLE TagNames ADD CONSTRAINT DF_FileCount DEFAULT 0 FOR FileCount;";
                    using (var cmd = new SqlCommand())
                    {
                        using (var conn = new SqlConnection(sFile))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText = sSQL;
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LogError("ChangeDB29to30", err, "", "Error", true, -1);
            }
        }

        /// <summary>
        /// Seeds TagNames with eight starter tags under four descriptions, and LicenseTypes with
        /// IDs 7 and 8, all as one batch of ten statements separated by CRLF, then records NewVer.
        /// </summary>
        private static void ChangeDB33to34(string sFile, string NewVer)
        {
            try
            {
                // The user name goes straight into the SQL text, so each single quote is doubled;
                // for example O'Neil becomes O''Neil.
                string sUser = Environment.UserName.Replace("'", "''");
                // Local time in a fixed yyyy-MM-dd HH:mm:ss form, so the literal does not depend
                // on the machine's date format.
                string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                //insert table items
                var sSQL = "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded)  Values ('Company Confidential','Confidentiality','" + sUser +
                              "','" + sNow + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded)  Values ('Public','Confidentiality','" + sUser +
                              "','" + sNow + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded)  Values ('Project1','Projects','" + sUser +
                              "','" + sNow + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded)  Values ('Project2','Projects','" + sUser +
                              "','" + sNow + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded)  Values ('Templates','Communications','" + sUser +
                              "','" + sNow + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded)  Values ('Logos','Communications','" + sUser +
                              "','" + sNow + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded)  Values ('HR','Organisation','" + sUser +
                              "','" + sNow + "');\r\n";
                sSQL += "Insert into TagNames (ConceptNamesDisplay, Description,[User],DateAdded)  Values ('Finance','Organisation','" + sUser +
                              "','" + sNow + "');\r\n";
                // Unlike the tag rows, the license rows give explicit IDs.
                sSQL += "Insert into LicenseTypes (ID, License) Values (7,'Workgroup Master');\r\n";
                sSQL += "Insert into LicenseTypes (ID, License) Values (8,'Cloud');";

                if (IsVistaConnection(sFile))
                {
                    using (var cmd = new VistaDBCommand())
                    {
                        using (var conn = new VistaDBConnection("Data Source='" + sFile + "'"))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText = sSQL;
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    using (var cmd = new SqlCommand())
                    {
                        using (var conn = new SqlConnection(sFile))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText = sSQL;
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LogError("ChangeDB33to34", err, "", "Error", true, -1);
            }
        }



        /// <summary>
        /// Adds the Mail table, one row per message, and MailTags, one row per tag linked to a
        /// message through MailID. Both tables get an identity key with a unique index, and
        /// MailTags gets a second index on MailID for lookups by message.
        /// </summary>
        private static void ChangeDB35to36(string sFile, string NewVer)
        {
            try
            {
                // The body text is capped at nvarchar(8192), nvarchar(max) on SQL Server, whose
                // limit is 4000. The subject, folder and entry ID are capped at 500 characters.
                string sSQL = @"Create Table [Mail] ([MailID] Int Not Null Identity(1,1), [MailFolder] nvarchar(500), [MailSubject] nVarChar(500) null, ";
                sSQL += @"[OutlookEntryID] nVarChar(500) Not Null, [Date] DateTime, [BodyText] nVarChar(8192) NULL);" + "\r\n";
                sSQL += @"CREATE UNIQUE INDEX [IK_MailID] ON [Mail]([MailID]);" + "\r\n";

                sSQL += @"Create Table [MailTags] ( [MailTagID] Int Not Null Identity(1,1), [MailID] Int Not Null, [Tag] nvarchar(500) NULL);" + "\r\n";
                sSQL += @"CREATE UNIQUE INDEX [IK_MailTagID] ON [MailTags]([MailTagID]);" + "\r\n";
                sSQL += @"CREATE INDEX [IK_MailTagMailID] ON [MailTags]([MailID]);" + "\r\n";

                if (IsVistaConnection(sFile))
                {
                    using (var cmd = new VistaDBCommand())
                    {
                        using (var conn = new VistaDBConnection(@"Data Source='" + sFile + @"'"))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText = sSQL;
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    using (var cmd = new SqlCommand())
                    {
                        using (var conn = new SqlConnection(sFile))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            // The Replace is case sensitive and matches only the exact spelling
                            // nVarChar(8192) used on the BodyText column; changing that spelling
                            // in the CREATE text would leave the 8192 size on SQL Server.
                            cmd.CommandText = sSQL.Replace("nVarChar(8192)", "nVarChar(max)");
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LogError("ChangeDB35to36", err, "", "Error", true, -1);
            }
        }

        /// <summary>
        /// Creates AutoRuleName, one row per rule, and AutoRuleSearch, holding many search strings
        /// per rule linked by AutoRuleID. TransformDB runs this step before ChangeDB35to36.
        /// </summary>
        private static void ChangeDB34to35(string sFile, string NewVer)
        {
            try
            {
                // AutoRuleID here is not an identity column, so the code that inserts rules must
                // supply the ID itself; the unique index rejects a repeated ID.
                string sSQL = @"Create Table [AutoRuleName] ([AutoRuleID] Int Not Null, [AutoRuleName] nvarchar(500), [AutoRuleTag] nVarChar(500) null, ";
                sSQL += @"[AutoRuleOperation] int Not Null Default 0,[AutoRuleUse] bit Not Null Default 0);" + "\r\n";
                sSQL += @"CREATE UNIQUE INDEX [IK_AutoRuleNameID] ON [AutoRuleName]([AutoRuleID]);" + "\r\n";

                // AutoRuleRegex is a bit flag that defaults to 0 for each search row, and the
                // second index speeds up fetching all searches of one rule.
                sSQL += @"Create Table [AutoRuleSearch] ( [ID] Int Not Null Identity(1,1), [AutoRuleID] Int Not Null, [AutoRuleSearch] nvarchar(500) NULL,[AutoRuleRegex] bit Not Null Default 0);" + "\r\n";
                sSQL += @"CREATE UNIQUE INDEX [IK_AutoSearchID] ON [AutoRuleSearch]([ID]);" + "\r\n";
                sSQL += @"CREATE INDEX [IK_AutoSearchRuleID] ON [AutoRuleSearch]([AutoRuleID]);" + "\r\n";

                if (IsVistaConnection(sFile))
                {
                    using (var cmd = new VistaDBCommand())
                    {
                        using (var conn = new VistaDBConnection(@"Data Source='" + sFile + @"'"))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText = sSQL;
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    using (var cmd = new SqlCommand())
                    {
                        using (var conn = new SqlConnection(sFile))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText = sSQL;
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LogError("ChangeDB34to35", err, "", "Error", true, -1);
            }
        }

        /// <summary>
        /// Creates the MD5Path table, with the MD5 column as primary key and a unique index on
        /// Path, so each hash and each path can appear at most once. The backend is picked from the
        /// bLocalVista flag, not from sFile as in the other steps.
        /// </summary>
        private static void ChangeDB13to14(string sFile, string NewVer)
        {
            try
            {
                if (bLocalVista)
                {
                    using (var cmd = new VistaDBCommand())
                    {
                        using (var conn = new VistaDBConnection(@"Data Source='" + sFile + @"'"))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText =
                                "Create Table [MD5Path] ([MD5] nvarchar(50) Not Null,[Path] nvarchar(500) Not Null)";
                            cmd.ExecuteNonQuery();
                            // The four statements run as separate commands with no transaction, so
                            // if a later one throws, the earlier ones stay applied and DBVersion
                            // keeps its old value.
                            cmd.CommandText = "ALTER TABLE [MD5Path] ADD CONSTRAINT [PK_MD5] PRIMARY KEY ([MD5]);";
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = "CREATE UNIQUE INDEX [UK_MD5Path_Path] ON [MD5Path]([Path]);";
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    using (var cmd = new SqlCommand())
                    {
                        using (var conn = new SqlConnection(sFile))
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            cmd.CommandText =
                                "Create Table dbo.[MD5Path] ([MD5] nvarchar(50) Not Null,[Path] nvarchar(500) Not Null)";
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = "ALTER TABLE dbo.[MD5Path] ADD CONSTRAINT [PK_MD5] PRIMARY KEY ([MD5]);";
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = "CREATE UNIQUE INDEX [UK_MD5Path_Path] ON [MD5Path]([Path]);";
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = "Update Configuration Set [Value]= '" + NewVer + "' Where [Name] = 'DBVersion'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LogError("ChangeDB13to14", err, "", "Error", true, -1);
            }
        }

        /// <summary>
        /// Inserts a tag row into TableName with FileCount 0, the Windows user name, the current
        /// local time and the description. The row is written only when ValidateTag passes, and
        /// NetworkConnectionVDB or NetworkConnection is used according to bNetworkVista; these
        /// connections are not opened here, so they must already be open.
        /// </summary>
        public static void AddNewTag(string sTagName, string sDesc, bool bShowErrors = true, string TableName = "ConceptNames")
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (ValidateTag(sTagName, sDesc, bShowErrors, TableName))
                {
                    if (bNetworkVista)
                    {
                        // The tag, user and description are bound as parameters, while the table
                        // name and the timestamp are joined into the SQL text.
                        var cmdNew = new VistaDBCommand {CommandType = CommandType.Text};
                        cmdNew.CommandText = "Insert into " + TableName +
                                             " (ConceptNamesDisplay,FileCount, [User],DateAdded,Description) Values ( @NewTag,0,@User,'" +
                                             DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',@NewDesc)";

                        cmdNew.Parameters.AddWithValue("@NewTag", sTagName);
                        cmdNew.Parameters.AddWithValue("@User", Environment.UserName);
                        // A null description is stored as empty, which matches how ValidateTag
                        // checks for duplicates.
                        cmdNew.Parameters.AddWithValue("@NewDesc", NullToEmpty(sDesc));
                        cmdNew.Connection = NetworkConnectionVDB;
                        cmdNew.ExecuteNonQuery();
                    }
                    else
                    {
                        var cmdNew = new SqlCommand {CommandType = CommandType.Text};
                        cmdNew.CommandText = "Insert into " + TableName +
                                             " (ConceptNamesDisplay,FileCount, [User],DateAdded,Description) Values ( @NewTag,0,@User,'" +
                                             DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "',@NewDesc)";
                        cmdNew.Parameters.AddWithValue("@NewTag", sTagName);
                        cmdNew.Parameters.AddWithValue("@User", Environment.UserName);
                        cmdNew.Parameters.AddWithValue("@NewDesc", NullToEmpty(sDesc));
                        cmdNew.Connection = NetworkConnection;
                        cmdNew.ExecuteNonQuery();
                    }
                }
                // The wait cursor is reset here, both after an insert and when validation fails.
                Cursor.Current = Cursors.Default;
            }
            catch (Exception err)
            {
                LogError("AddNewTag Error", err, "", "Error", bShowErrors, -1);
            }
        }

        /// <summary>
        /// Checks run in this order: null or empty name, illegal characters, the reserved markers, then an
        /// existing row with the same name and description. Each rejection logs the reason (or
        /// shows it when bShowErrors is set), resets the cursor and returns false.
        /// </summary>
        public static bool ValidateTag(string sTagName, string sDesc, bool bShowErrors = true, string sTable = "ConceptNames")
        {
            try
            {
                var err = new Exception();

                if (string.IsNullOrEmpty(sTagName))
                {
                    err = new Exception("No text for new tag entered");
                    LogError("Validate Tag", err, "", "Error", bShowErrors, -1);
                    Cursor.Current = Cursors.Default;
                    return false;
                }

                // CheckLegalTag writes the first offending character into IllegalChar through ref.
                char IllegalChar = ' ';
                if (!CheckLegalTag(sTagName, ref IllegalChar))
                {
                    string sIllegalChar = " ";
                    // Whitespace is reported as a two digit hex code, so a tab shows as 09. A
                    // whitespace character above 255 makes Convert.ToByte throw, and the outer
                    // catch then logs it and returns false.
                    if (char.IsWhiteSpace(IllegalChar))
                        sIllegalChar = " with Hex value " + Convert.ToByte(IllegalChar).ToString("x2");
                    else
                        sIllegalChar = IllegalChar.ToString();
                    err =
                        new Exception("Tags contains illegal tag " + sIllegalChar + ". (Commas,tabs and illegal file name chars not allowed in tags.)");
                    LogError("Validate Tag", err, "", "Error", bShowErrors, -1);
                    Cursor.Current = Cursors.Default;
                    return false;
                }
                // The tag is searched for each marker as a substring, anywhere in the name.
                if (sTagName.IndexOf("!TS!") != -1 || sTagName.IndexOf("!AT!") != -1)
                {
                    err = new Exception("Tags cannot contain reserved string !TS! or !AT!");
                    LogError("Validate Tag", err, "", "Error", bShowErrors, -1);
                    Cursor.Current = Cursors.Default;
                    return false;
                }

                //check existance
                string sErr = "";
                // sType is passed to GetFromDB as it is, to choose which database the duplicate
                // check reads.
                string sType = sEnvNetwork + dbLogin;
                // Uniqueness covers the name and description pair, so the same tag name may exist
                // under different descriptions. A null sDesc counts as empty, as the insert stores
                // it.
                DataTable tblCheckVistaConcepts = GetFromDB(sType, "Select ConceptNamesDisplay from " + sTable
                                                                   + " where ConceptNamesDisplay = '" + sTagName.Replace("'", "''") + "' and Description = '" + NullToEmpty(sDesc).Replace("'", "''") + "'", ref sErr);
                if (sErr != "")
                {
                    err = new Exception(sErr);
                    LogError("Validate Tag", err, "", "Error", bShowErrors, -1);
                    Cursor.Current = Cursors.Default;
                    return false;
                }

                // A duplicate is reported only by message box when bShowErrors is set; unlike the
                // other rejections, it is not passed to LogError.
                if (tblCheckVistaConcepts.Rows.Count != 0)
                {
                    if (bShowErrors)
                        MessageBox.Show(@"New/Renamed Tag " + sTagName + " and Description " + sDesc + " already exists in tag list.");
                    Cursor.Current = Cursors.Default;
                    return false;
                }
                return true;
            }
            catch (Exception err)
            {
                // Any exception, including one from the database read, counts as a failed
                // validation.
                LogError("Validate Tag Error", err, "", "Error", bShowErrors, -1);
                return false;
            }
        }

        /// <summary>
        /// Runs every upgrade step from OldVer up to 3.6 in order, each step writing its own target
        /// version into DBVersion as it finishes. The steps run one after another, so the order of
        /// the cases is the order of the schema changes.
        /// </summary>
        public static void TransformDB(string sFile, string OldVer, string NewVer)
        {
            // Versions are compared as numbers, outside the try, so a version string that does not
            // parse throws to the caller. For example, OldVer 3.5 and NewVer 3.6 go on, while 3.6
            // and 3.6 return at once.
            if (Convert.ToDouble(OldVer) >= Convert.ToDouble(NewVer))
                // no need to transform          
                return;

            int iErr = 0;
            // For a VistaDB file, polls every 500 ms until the file exists and only proceeds once
            // it does; a SQL Server connection string names no file. Doubled single quotes are
            // undone first because sFile may arrive escaped for SQL text.
            while (IsVistaConnection(sFile) && File.Exists((sFile.Replace("''", "'"))) == false)
            {
                Thread.Sleep(500);
                iErr++;
            }

            try
            {
                // The switch matches OldVer as a string, not as a number, so it must be spelled
                // exactly as a case label, with one digit after the point.
                switch (OldVer)
                {
                    case "1.0":
                    // Default shares the 1.0 entry, so an OldVer that matches no label runs the
                    // whole chain from the first step. For example, OldVer 3.6 with NewVer 3.7
                    // passes the numeric check and reaches this label.
                    default:
                        ChangeDB10to11(sFile, "1.1");
                        // Each goto case passes control to the next label, so entering at 2.9 runs
                        // the steps 2.9 to 3.0, then 3.0 to 3.1, and so on through 3.5 to 3.6.
                        goto case "1.1";
                    case "1.1":
                        ChangeDB11to12(sFile, "1.2");
                        goto case "1.2";
                    case "1.2": 
                        ChangeDB12to13(sFile, "1.3");
                        goto case "1.3";
                    case "1.3":
                        ChangeDB13to14(sFile, "1.4");
                        goto case "1.4";
                    case "1.4":
                        ChangeDB14to15(sFile, "1.5");
                        goto case "1.5";
                    case "1.5":
                        ChangeDB15to16(sFile, "1.6");
                        goto case "1.6";
                    case "1.6":
                        ChangeDB16to17(sFile, "1.7");
                        goto case "1.7";
                    case "1.7":
                        ChangeDB17to18(sFile, "1.8");
                        goto case "1.8";
                    case "1.8":
                        ChangeDB18to19(sFile, "1.9");
                        goto case "1.9";
                    case "1.9":
                        ChangeDB19to20(sFile, "2.0");
                        goto case "2.0";
                    case "2.0":
                        ChangeDB20to21(sFile, "2.1");
                        goto case "2.1";
                    case "2.1":
                        ChangeDB21to22(sFile, "2.2");
                        goto case "2.2";
                    case "2.2":
                        ChangeDB22to23(sFile, "2.3");
                        goto case "2.3";
                    case "2.3":
                        ChangeDB23to24(sFile, "2.4");
                        goto case "2.4";
                    case "2.4":
                        ChangeDB24to25(sFile, "2.5");
                        goto case "2.5";
                    case "2.5":
                        ChangeDB25to26(sFile, "2.6");
                        goto case "2.6";
                    case "2.6":
                        ChangeDB26to27(sFile, "2.7");
                        goto case "2.7";
                    case "2.7":
                        ChangeDB27to28(sFile, "2.8");
                        goto case "2.8";
                    case "2.8":
                        ChangeDB28to29(sFile, "2.9");
                        goto case "2.9";
                    case "2.9":
                        ChangeDB29to30(sFile, "3.0");
                        goto case "3.0";
                    case "3.0":
                        ChangeDB30to31(sFile, "3.1");
                        goto case "3.1";
                    case "3.1":
                        ChangeDB31to32(sFile, "3.2");
                        goto case "3.2";
                    case "3.2":
                        ChangeDB32to33(sFile, "3.3");
                        goto case "3.3";
                    case "3.3":
                        ChangeDB33to34(sFile, "3.4");
                        goto case "3.4";
                    case "3.4":
                        ChangeDB34to35(sFile, "3.5");
                        goto case "3.5";
                    // The last step in the chain; break ends the fall-through at 3.6.
                    case "3.5":
                        ChangeDB35to36(sFile, "3.6");
                        break;
                }
            }
            catch (Exception err)
            {
                LogError("TransformDB2 error", err, "", "Error", true, -1);
            }
        }

        /// <summary>
        /// Starts a hidden cmd.exe running rd /s /q on the folder and returns at once, without
        /// waiting, so the folder may still exist when the method returns. It returns false once
        /// the process has been started and true when starting it throws.
        /// </summary>
        public static bool DeleteFolder(string sFolder)
        {
            try
            {
                // Double quotes are removed from the path so it cannot end the quoted argument
                // early, and a null folder becomes an empty path.
                Process.Start(new ProcessStartInfo { Arguments = "/C rd /s /q \"" + (sFolder ?? "").Replace("\"", "") + "\"", WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true, FileName = "cmd.exe" });

                return false;
            }
            catch (Exception err)
            {
                LogError("DeleteFolder", err, sFolder, "Error", true, -1);
                return true;
            }
        }

        /// <summary>
        /// Extension that returns the last iMaxLength characters of a string. For example,
        /// "abcdef".Right(3) gives "def"; a string no longer than iMaxLength comes back unchanged,
        /// and null or empty gives an empty string.
        /// </summary>
        public static string Right(this string sValue, int iMaxLength)
        {
            if (String.IsNullOrEmpty(sValue))
            {
                sValue = String.Empty;
            }
            else if (sValue.Length > iMaxLength)
            {
                // A negative iMaxLength also lands here, because any length exceeds it, and
                // Substring then throws.
                sValue = sValue.Substring(sValue.Length - iMaxLength, iMaxLength);
            }

            return sValue;
        }

        /// <summary>
        /// Rebuilds FileKeywords from the comma separated KeywordsText of each Files row, read in
        /// ID order. The table is emptied first, then keywords are inserted one by one through
        /// KeywordInsert, and lblStatus is updated as rows are processed.
        /// </summary>
        public static void FillFileKeywords(VistaDBConnection VDBConnection, Label lblStatus)
        {
            string sErr = "";
            var err = new Exception();
            string sSQL = "Select IndexID,ID,KeywordsText from Files Order By ID";
            // The read uses the VDBConnection that was passed in, while the delete below runs on
            // LocalConnectionVDB.
            DataTable recentFiles = GetFromDB(ref VDBConnection, sSQL, ref sErr);
            // A failed read is logged, and FileKeywords is left as it is.
            if (sErr != "")
            {
                LogError("Error getting data from Files table", err, sErr, "Error", true, -1);
                return;
            }

            // The delete runs only after a successful read, so a failed read leaves the old
            // keywords in place.
            var cmd = new VistaDBCommand {CommandText = "Delete from FileKeywords", Connection = LocalConnectionVDB, CommandTimeout = 0};
            cmd.ExecuteNonQuery();
            int i = 0;
            foreach (DataRow dr in recentFiles.Rows)
            {
                string txt = dr.Field<string>("KeywordsText");
                if (!string.IsNullOrEmpty(txt))
                {
                    string[] words = txt.Split(',');
                    // The loop starts at index 1 and stops before GetUpperBound, so the first and
                    // last items of the split are not inserted. For example, "a,b,c,d" has upper
                    // bound 3, so j runs 1 and 2, inserting b at position 0 and c at position 1.
                    for (int j = 1; j < words.GetUpperBound(0); j++)
                    {
                        KeywordInsert(ref VDBConnection, dr.Field<Int32>("IndexID"), dr.Field<Int32>("ID"), j - 1, words[j]);
                    }
                }
                i++;
                // The label is updated only every 100 rows, for example after rows 100 and 200 of
                // 250, so the last count it shows can be below the total.
                if (i % 100 == 0)
                    lblStatus.Text = "Filling FileKeywords - row " + i + " of " + recentFiles.Rows.Count + "processed.";
            }
        }
    }
}
