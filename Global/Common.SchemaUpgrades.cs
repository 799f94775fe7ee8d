/*
 * Upgrades a database's schema one numbered version at a time, with each private ChangeDB method
 * moving it from one version to the next. Every method first calls IsVistaConnection on sFile to
 * pick a provider. For VistaDB, sFile is a file path that is wrapped into a Data Source connection
 * string. Otherwise sFile is passed unchanged as a SQL Server connection string. Each method runs
 * its statements in a fixed order on one opened connection, and its last statement writes NewVer
 * into the Configuration row named DBVersion. Any exception goes to LogError under the method's
 * name and is not rethrown. Because nothing runs inside a transaction, a failure partway leaves
 * the earlier statements applied while DBVersion keeps its old value.
 */
using System;
using System.Configuration;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.Win32;
using DocumentFormat.OpenXml.Packaging;
using VistaDB.Provider;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Redefines the vwErrors view with the same select list on both providers. ALTER VIEW
        /// replaces the whole definition, so any column left out of this text disappears from the
        /// view.
        /// </summary>
        private static void ChangeDB16to17(string sFile, string NewVer) 
        {
            try
            {
                // The VistaDB branch and the SQL Server branch run the same steps and differ only
                // in provider classes and connection strings.
                if (IsVistaConnection(sFile))
                {
                    // For VistaDB the connection string is built by quoting sFile as a Data Source
                    // path. The SQL Server branch below uses sFile itself as the connection
                    // string.
                    using (var cmdVista = new VistaDBCommand())
                    {
                        using VistaDBConnection vCon = new VistaDBConnection("Data Source='" + sFile + "'");
                        vCon.Open();

                        cmdVista.Connection = vCon;

                        // The left joins keep errors whose FileID or FolderID has no match,
                        // returning null Name, OutlookEntryID, Ext and FolderName for them.
                        // StackTrace is the fixed text 'Details..' in every row rather than data
                        // from Errors. This VistaDB text has no TOP.
                        cmdVista.CommandText = "Alter View vwErrors as SELECT  dbo.Errors.ID, dbo.Errors.ErrorDate, dbo.Errors.UserName, dbo.Files.Name, dbo.Folders.FolderName, dbo.Errors.ErrorText, dbo.Errors.ErrorEvent, dbo.Errors.ErrorType, dbo.Errors.ExceptionMessage, 'Details..' AS StackTrace, dbo.Files.OutlookEntryID, dbo.Files.Ext, dbo.Errors.RunID FROM  dbo.Errors Left JOIN dbo.Files  ON dbo.Files.ID = dbo.Errors.FileID Left Join Folders On Files.FolderID = Folders.FolderID ORDER BY dbo.Errors.ID DESC";
                        cmdVista.ExecuteNonQuery();

                        // The parameter is added only now, so the ALTER VIEW above ran with an
                        // empty parameter collection. @NewVer is bound by name in the UPDATE that
                        // follows.
                        cmdVista.Parameters.AddWithValue("@NewVer", NewVer);
                        // This runs last, so DBVersion changes only after the view change
                        // succeeded. If no Configuration row is named DBVersion, the update
                        // touches zero rows and raises no error.
                        cmdVista.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdVista.ExecuteNonQuery();

                        vCon.Dispose();
                    }
                }
                else
                {
                    using (var cmdSQL = new SqlCommand())
                    {
                        using SqlConnection sCon = new SqlConnection(sFile);
                        sCon.Open();
                        cmdSQL.Connection = sCon;

                        // SQL Server refuses ORDER BY inside a view unless TOP, OFFSET or FOR XML
                        // is present, hence TOP 100000. The view is therefore limited to the
                        // 100000 highest Errors.ID values. The order in which rows come back from
                        // the view is not guaranteed unless the outer query orders them.
                        cmdSQL.CommandText = "Alter View vwErrors as SELECT  TOP 100000 dbo.Errors.ID, dbo.Errors.ErrorDate, dbo.Errors.UserName, dbo.Files.Name, dbo.Folders.FolderName, dbo.Errors.ErrorText, dbo.Errors.ErrorEvent, dbo.Errors.ErrorType, dbo.Errors.ExceptionMessage, 'Details..' AS StackTrace, dbo.Files.OutlookEntryID, dbo.Files.Ext, dbo.Errors.RunID FROM  dbo.Errors Left JOIN dbo.Files  ON dbo.Files.ID = dbo.Errors.FileID Left Join Folders On Files.FolderID = Folders.FolderID ORDER BY dbo.Errors.ID DESC";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdSQL.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdSQL.ExecuteNonQuery();

                        sCon.Dispose();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // The exception is logged and swallowed, so the caller continues as if the step
                // had run even when DBVersion was not advanced.
                LogError("ChangeDB16to17", ex);
            }
        }
        
        //Adding to userlog
        private static void ChangeDB17to18(string sFile, string NewVer)
        {
            // Gives UserLog a primary key on ID and a nullable Keywords text column.
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (var cmdVista = new VistaDBCommand())
                    {
                        VistaDBConnection vCon = new VistaDBConnection("Data Source='" + sFile + "'");
                        vCon.Open();

                        cmdVista.Connection = vCon;

                        // This runs first. It fails if UserLog.ID has duplicates or nulls, or if a
                        // constraint named PK_ID already exists. In that case Keywords is not
                        // added and DBVersion stays unchanged.
                        cmdVista.CommandText = "ALTER TABLE [UserLog] ADD CONSTRAINT [PK_ID] PRIMARY KEY ([ID])";
                        cmdVista.ExecuteNonQuery();

                        // The column is nullable with no default, so every existing UserLog row
                        // gets a null Keywords value.
                        cmdVista.CommandText = "ALTER TABLE UserLog ADD [Keywords] NVarChar(MAX) NULL";
                        cmdVista.ExecuteNonQuery();

                        cmdVista.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdVista.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdVista.ExecuteNonQuery();

                        vCon.Dispose();
                    }
                }
                else
                {
                    using (var cmdSQL = new SqlCommand())
                    {
                        // Here sFile is taken as a complete SQL Server connection string, not as a
                        // file path.
                        SqlConnection sCon = new SqlConnection(sFile);
                        sCon.Open();
                        cmdSQL.Connection = sCon;

                        cmdSQL.CommandText = "ALTER TABLE [UserLog] ADD CONSTRAINT [PK_ID] PRIMARY KEY ([ID])";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.CommandText = "ALTER TABLE UserLog ADD [Keywords] NVarChar(MAX) NULL";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdSQL.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdSQL.ExecuteNonQuery();
                        sCon.Dispose();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Failures are reported under this method's name; nothing is returned to the
                // caller.
                LogError("ChangeDB17to18", ex);
            }
        }

        //Adding to database binary classification
        private static void ChangeDB18to19(string sFile, string NewVer)
        {
            // Creates the BinaryClasses and BinaryClassifier tables and their lookup indexes.
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (var cmdVista = new VistaDBCommand())
                    {
                        VistaDBConnection vCon = new VistaDBConnection("Data Source='" + sFile + "'");
                        vCon.Open();

                        cmdVista.Connection = vCon;

                        // Use and Visible default to 1, so rows inserted without those columns are
                        // active and visible. No primary key is declared, so duplicate Class
                        // values are accepted.
                        cmdVista.CommandText = "Create Table [BinaryClasses] ([Class] nvarchar(500) Not Null, [Use] bit NOT NULL DEFAULT (1), [Visible] bit NOT NULL DEFAULT (1))";
                        cmdVista.ExecuteNonQuery();
                        
                        // The table must exist before its index, which is why each CREATE TABLE
                        // runs before its CREATE INDEX. The index is not unique.
                        cmdVista.CommandText = "CREATE INDEX [IK_BinaryClasses_Class_Class] ON [BinaryClasses]([Class]);";
                        cmdVista.ExecuteNonQuery();

                        // BinaryClassifier refers to a class only by the Class text; these
                        // statements create no foreign key linking it to BinaryClasses.
                        cmdVista.CommandText = "Create Table [BinaryClassifier] ([Class] nvarchar(500) Not Null,[Phrase] nvarchar(500) Not Null,  [Use] bit NOT NULL DEFAULT (1))";
                        cmdVista.ExecuteNonQuery();

                        cmdVista.CommandText = "CREATE INDEX [IK_BinaryClassifier_Class] ON [BinaryClassifier]([Class]);";
                        cmdVista.ExecuteNonQuery();

                        // Separate single-column indexes on Class and on Phrase serve lookups on
                        // either column alone.
                        cmdVista.CommandText = "CREATE INDEX [IK_BinaryClassifier_Phrase] ON [BinaryClassifier]([Phrase]);";
                        cmdVista.ExecuteNonQuery();

                        cmdVista.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdVista.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdVista.ExecuteNonQuery();

                        vCon.Dispose();
                    }
                }
                else
                {
                    using (var cmdSQL = new SqlCommand())
                    {
                        SqlConnection sCon = new SqlConnection(sFile);
                        sCon.Open();
                        cmdSQL.Connection = sCon;

                        // Running this step a second time fails at this first CREATE TABLE because
                        // the table already exists, so DBVersion is not written again.
                        cmdSQL.CommandText = "Create Table [BinaryClasses] ([Class] nvarchar(500) Not Null, [Use] bit NOT NULL DEFAULT (1), [Visible] bit NOT NULL DEFAULT (1))";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.CommandText = "CREATE INDEX [IK_BinaryClasses_Class_Class] ON [BinaryClasses]([Class]);";
                        cmdSQL.ExecuteNonQuery();
                        
                        cmdSQL.CommandText = "Create Table [BinaryClassifier] ([Class] nvarchar(500) Not Null,[Phrase] nvarchar(500) Not Null,  [Use] bit NOT NULL DEFAULT (1))";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.CommandText = "CREATE INDEX [IK_BinaryClassifier_Class] ON [BinaryClassifier]([Class]);";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.CommandText = "CREATE INDEX [IK_BinaryClassifier_Phrase] ON [BinaryClassifier]([Phrase]);";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdSQL.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdSQL.ExecuteNonQuery();
                        sCon.Dispose();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Errors from any of the five DDL statements end up here, and the statements that
                // already ran stay in place.
                LogError("ChangeDB18to19", ex);
            }
        }

        //Adding new fields to classifier tables
        private static void ChangeDB19to20(string sFile, string NewVer)
        {
            // Adds a nullable Classifier column to both tables created by ChangeDB18to19, which
            // must therefore have run first.
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (var cmdVista = new VistaDBCommand())
                    {
                        VistaDBConnection vCon = new VistaDBConnection("Data Source='" + sFile + "'");
                        vCon.Open();

                        cmdVista.Connection = vCon;

                        // Existing rows in both tables get a null Classifier; no default is set.
                        cmdVista.CommandText = "ALTER TABLE [BinaryClasses] ADD [Classifier] NVarChar(MAX) NULL";
                        cmdVista.ExecuteNonQuery();

                        cmdVista.CommandText = "ALTER TABLE [BinaryClassifier] ADD [Classifier] NVarChar(MAX) NULL";
                        cmdVista.ExecuteNonQuery();

                        cmdVista.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdVista.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdVista.ExecuteNonQuery();

                        vCon.Dispose();
                    }
                }
                else
                {
                    using (var cmdSQL = new SqlCommand())
                    {
                        SqlConnection sCon = new SqlConnection(sFile);
                        sCon.Open();
                        cmdSQL.Connection = sCon;

                        cmdSQL.CommandText = "ALTER TABLE [BinaryClasses] ADD [Classifier] NVarChar(MAX) NULL";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.CommandText = "ALTER TABLE [BinaryClassifier] ADD [Classifier] NVarChar(MAX) NULL";
                        cmdSQL.ExecuteNonQuery();
                        
                        cmdSQL.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdSQL.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdSQL.ExecuteNonQuery();
                        sCon.Dispose();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // A failure on the second ALTER leaves BinaryClasses changed and DBVersion
                // unchanged.
                LogError("ChangeDB19to20", ex);
            }
        }

        //Changes in error table
        private static void ChangeDB20to21(string sFile, string NewVer)
        {
            // Adds the ErrFile and ErrFolder text columns to Errors.
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (var cmdVista = new VistaDBCommand())
                    {
                        VistaDBConnection vCon = new VistaDBConnection("Data Source='" + sFile + "'");
                        vCon.Open();

                        cmdVista.Connection = vCon;

                        // One ALTER TABLE adds both columns through a comma-separated list. If
                        // either column already exists, the statement fails and DBVersion is not
                        // updated. vwErrors, as defined in ChangeDB16to17, does not select these
                        // columns.
                        cmdVista.CommandText = "ALTER TABLE [Errors] ADD [ErrFile] NVarChar(MAX) NULL, [ErrFolder] NVarChar(MAX) NULL";
                        cmdVista.ExecuteNonQuery();

                        cmdVista.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdVista.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdVista.ExecuteNonQuery();

                        vCon.Dispose();
                    }
                }
                else
                {
                    using (var cmdSQL = new SqlCommand())
                    {
                        SqlConnection sCon = new SqlConnection(sFile);
                        sCon.Open();
                        cmdSQL.Connection = sCon;

                        cmdSQL.CommandText = "ALTER TABLE [Errors] ADD [ErrFile] NVarChar(MAX) NULL, [ErrFolder] NVarChar(MAX) NULL";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdSQL.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdSQL.ExecuteNonQuery();
                        sCon.Dispose();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Logged under this method's name; the caller is not told of the failure.
                LogError("ChangeDB20to21", ex);
            }
        }

        //Changes for multiple apps
        private static void ChangeDB21to22(string sFile, string NewVer)
        {
            // Adds a Program column to Licenses and an Application column to Errors.
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (var cmdVista = new VistaDBCommand())
                    {
                        VistaDBConnection vCon = new VistaDBConnection("Data Source='" + sFile + "'");
                        vCon.Open();

                        cmdVista.Connection = vCon;

                        // Licenses is changed first, so a failure on the Errors statement leaves
                        // Program added while DBVersion stays unchanged.
                        cmdVista.CommandText = "ALTER TABLE [Licenses] ADD [Program] NVarChar(MAX) NULL";
                        cmdVista.ExecuteNonQuery();

                        // Existing Errors rows keep a null Application; unlike UserLog in the next
                        // step, no backfill runs here.
                        cmdVista.CommandText = "ALTER TABLE [Errors] ADD [Application] NVarChar(MAX) NULL";
                        cmdVista.ExecuteNonQuery();

                        cmdVista.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdVista.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdVista.ExecuteNonQuery();

                        vCon.Dispose();
                    }
                }
                else
                {
                    using (var cmdSQL = new SqlCommand())
                    {
                        SqlConnection sCon = new SqlConnection(sFile);
                        sCon.Open();
                        cmdSQL.Connection = sCon;

                        cmdSQL.CommandText = "ALTER TABLE [Licenses] ADD [Program] NVarChar(MAX) NULL";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.CommandText = "ALTER TABLE [Errors] ADD [Application] NVarChar(MAX) NULL";
                        cmdSQL.ExecuteNonQuery();
                        
                        cmdSQL.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdSQL.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdSQL.ExecuteNonQuery();
                        sCon.Dispose();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Any failure is logged under this method's name and swallowed.
                LogError("ChangeDB21to22", ex);
            }
        }

        //Changes for multiple apps
        private static void ChangeDB22to23(string sFile, string NewVer)
        {
            // Adds Application and TagAction columns to UserLog and fills Application for the rows
            // already present.
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (var cmdVista = new VistaDBCommand())
                    {
                        VistaDBConnection vCon = new VistaDBConnection("Data Source='" + sFile + "'");
                        vCon.Open();

                        cmdVista.Connection = vCon;

                        cmdVista.CommandText = "ALTER TABLE [UserLog] ADD [Application] NVarChar(MAX) NULL";
                        cmdVista.ExecuteNonQuery();

                        // TagAction is left null for existing rows.
                        cmdVista.CommandText = "ALTER TABLE [UserLog] ADD [TagAction] NVarChar(MAX) NULL";
                        cmdVista.ExecuteNonQuery();

                        // There is no WHERE clause, so every existing UserLog row is stamped, and
                        // an empty table is simply left empty. The UPDATE runs as its own command
                        // after the ALTER has completed. SQL Server fails to compile a batch that
                        // refers to a column added earlier in the same batch.
                        cmdVista.CommandText = "Update [UserLog] Set [Application] = 'FindAlike'";
                        cmdVista.ExecuteNonQuery();

                        cmdVista.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdVista.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdVista.ExecuteNonQuery();

                        vCon.Dispose();
                    }
                }
                else
                {
                    using (var cmdSQL = new SqlCommand())
                    {
                        SqlConnection sCon = new SqlConnection(sFile);
                        sCon.Open();
                        cmdSQL.Connection = sCon;

                        cmdSQL.CommandText = "ALTER TABLE [UserLog] ADD [Application] NVarChar(MAX) NULL";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.CommandText = "ALTER TABLE [UserLog] ADD [TagAction] NVarChar(MAX) NULL";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.CommandText = "Update [UserLog] Set [Application] = 'FindAlike'";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdSQL.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdSQL.ExecuteNonQuery();

                        sCon.Dispose();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // A failure after the ALTERs leaves the new columns in place with DBVersion
                // unchanged.
                LogError("ChangeDB22to23", ex);
            }
        }
        
        private static void ChangeDB23to24(string sFile, string NewVer)
        {
            // Adds a nullable Description column to ConceptNames. ChangeDB26to27 later copies
            // ConceptNames' columns, so this column is carried into TagNames.
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (var cmdVista = new VistaDBCommand())
                    {
                        VistaDBConnection vCon = new VistaDBConnection("Data Source='" + sFile + "'");
                        vCon.Open();

                        cmdVista.Connection = vCon;

                        // Existing rows get a null Description.
                        cmdVista.CommandText = "ALTER TABLE [ConceptNames] ADD [Description] NVarChar(MAX) NULL";
                        cmdVista.ExecuteNonQuery();

                        cmdVista.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdVista.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdVista.ExecuteNonQuery();

                        vCon.Dispose();
                    }
                }
                else
                {
                    using (var cmdSQL = new SqlCommand())
                    {
                        SqlConnection sCon = new SqlConnection(sFile);
                        sCon.Open();
                        cmdSQL.Connection = sCon;

                        cmdSQL.CommandText = "ALTER TABLE [ConceptNames] ADD [Description] NVarChar(MAX) NULL";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdSQL.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdSQL.ExecuteNonQuery();

                        sCon.Dispose();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Logged under this method's name; not rethrown.
                LogError("ChangeDB23to24", ex);
            }
        }
        
        private static void ChangeDB24to25(string sFile, string NewVer)
        {
            // A data-only step: it changes one row's text and then records the new version.
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (var cmdVista = new VistaDBCommand())
                    {
                        VistaDBConnection vCon = new VistaDBConnection("Data Source='" + sFile + "'");
                        vCon.Open();

                        cmdVista.Connection = vCon;

                        // Only the LicenseTypes row with ID 2 is renamed. If no such row exists,
                        // zero rows change and no error is raised, so DBVersion still advances.
                        cmdVista.CommandText = "Update LicenseTypes Set [License]= 'Desktop Demo' Where ID = 2";
                        cmdVista.ExecuteNonQuery();

                        cmdVista.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdVista.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdVista.ExecuteNonQuery();

                        vCon.Dispose();
                    }
                }
                else
                {
                    using (var cmdSQL = new SqlCommand())
                    {
                        SqlConnection sCon = new SqlConnection(sFile);
                        sCon.Open();
                        cmdSQL.Connection = sCon;

                        cmdSQL.CommandText = "Update LicenseTypes Set [License]= 'Desktop Demo' Where ID = 2";
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdSQL.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdSQL.ExecuteNonQuery();

                        sCon.Dispose();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Logged under this method's name; not rethrown.
                LogError("ChangeDB24to25", ex);
            }
        }
        
        //Changes for address components
        private static void ChangeDB25to26(string sFile, string NewVer)
        {
            // The table creation and ten INSERTs form one batch separated only by spaces, which
            // T-SQL accepts without semicolons. The whole batch is sent in a single
            // ExecuteNonQuery on either provider. Because Description is nchar(255), stored text
            // is padded with trailing spaces to 255 characters. Include is 1 only for AddressID 2,
            // 3 and 4. Order equals AddressID from 1 to 10. UseShort is 0 everywhere, the same as
            // its default.
            string sSeq = "CREATE TABLE [AddressComponents]( " +
                        "[AddressID] [int] NOT NULL, " +
                        "[Description] [nchar](255) NULL, " +
                        "[Include] [bit] NOT NULL, " +
                        "[UseShort] [bit] NOT NULL  DEFAULT ((0)), " +
                        "[Order] [int] NULL, " +
                        "CONSTRAINT [PK_AddressComponents] PRIMARY KEY CLUSTERED ([AddressID] ASC) " +
                        ") " +
                        "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (1, N'Level 1 (Sometimes Postcode)', 0, 0, 1) " +
                        "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (2, N'Level 2 (Sometimes Country)', 1, 0, 2) " +
                        "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (3, N'Level 3 (Sometimes State)', 1, 0, 3) " +
                        "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (4, N'Level 4', 1, 0, 4) " +
                        "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (5, N'Level 5', 0, 0, 5) " +
                        "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (6, N'Level 6', 0, 0, 6) " +
                        "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (7, N'Level 7', 0, 0, 7) " +
                        "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (8, N'Level 8', 0, 0, 8) " +
                        "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (9, N'Level 9', 0, 0, 9) " +
                        "INSERT [AddressComponents] ([AddressID], [Description], [Include], [UseShort], [Order]) VALUES (10, N'Level 10', 0, 0, 10) ";
            // The primary key on AddressID rejects duplicate IDs. Re-running the step fails at
            // CREATE TABLE before any INSERT.
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (var cmdVista = new VistaDBCommand())
                    {
                        VistaDBConnection vCon = new VistaDBConnection("Data Source='" + sFile + "'");
                        vCon.Open();

                        cmdVista.Connection = vCon;

                        // If CREATE TABLE succeeds but an INSERT fails, the table may stay with
                        // some rows, and DBVersion is not updated.
                        cmdVista.CommandText = sSeq;
                        cmdVista.ExecuteNonQuery();

                        cmdVista.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdVista.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdVista.ExecuteNonQuery();

                        vCon.Dispose();
                    }
                }
                else
                {
                    using (var cmdSQL = new SqlCommand())
                    {
                        SqlConnection sCon = new SqlConnection(sFile);
                        sCon.Open();
                        cmdSQL.Connection = sCon;

                        cmdSQL.CommandText = sSeq;
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdSQL.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdSQL.ExecuteNonQuery();

                        sCon.Dispose();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Logged under this method's name; not rethrown.
                LogError("ChangeDB25to26", ex);
            }
        }
        
        private static void ChangeDB26to27(string sFile, string NewVer)
        {
            // SELECT INTO creates TagNames with ConceptNames' columns and copies every row whose
            // User differs from 'System'. Rows with a null User are also left out, since comparing
            // null with 'System' is not true. The statement fails if TagNames already exists.
            string sSeq1 = "Select * Into [TagNames] from ConceptNames Where [User] <> 'System'";
            // On SQL Server, SELECT INTO does not carry over the source's primary key, so one is
            // added on ID here. It fails if the copied ID values contain nulls or duplicates.
            string sSeq2 = "Alter table TagNames ADD CONSTRAINT [PK_TAGNAMES] PRIMARY KEY CLUSTERED ([ID] ASC)";
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (var cmdVista = new VistaDBCommand())
                    {
                        VistaDBConnection vCon = new VistaDBConnection("Data Source='" + sFile + "'");
                        vCon.Open();

                        cmdVista.Connection = vCon;

                        // The copy must finish before the constraint can be added to the new
                        // table, so the two statements run in this order.
                        cmdVista.CommandText = sSeq1;
                        cmdVista.ExecuteNonQuery();
                        cmdVista.CommandText = sSeq2;
                        cmdVista.ExecuteNonQuery();

                        cmdVista.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdVista.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdVista.ExecuteNonQuery();

                        vCon.Dispose();
                    }
                }
                else
                {
                    using (var cmdSQL = new SqlCommand())
                    {
                        SqlConnection sCon = new SqlConnection(sFile);
                        sCon.Open();
                        cmdSQL.Connection = sCon;

                        cmdSQL.CommandText = sSeq1;
                        cmdSQL.ExecuteNonQuery();
                        cmdSQL.CommandText = sSeq2;
                        cmdSQL.ExecuteNonQuery();


                        cmdSQL.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdSQL.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdSQL.ExecuteNonQuery();

                        sCon.Dispose();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A failure on the key leaves TagNames created with DBVersion unchanged, so a
                // rerun then fails at SELECT INTO.
                LogError("ChangeDB26to27", ex);
            }
        }
        
        private static void ChangeDB27to28(string sFile, string NewVer)
        {
            // Builds one script of semicolon-terminated statements. The provider check decides how
            // the old key is dropped and how ID becomes an identity column. The script is then
            // sent in a single call.
            try
            {
                // UseSearchIndex is NOT NULL with default 1. On SQL Server, existing rows are
                // filled with 1 so the NOT NULL rule holds.
                string sSeq = "Alter table [SourceIndexes] ADD [UseSearchIndex] Bit NOT NULL DEFAULT 1;\r\n";
                // These two ALTER COLUMN statements fail if any existing row holds a null in Use
                // or Index. Index must be non-nullable before it can become the primary key below.
                sSeq += "ALTER TABLE [SourceIndexes] ALTER COLUMN [Use] BIT NOT NULL;\r\n";
                sSeq += "ALTER TABLE [SourceIndexes] ALTER COLUMN [Index] NVARCHAR(255) NOT NULL;\r\n";
                // A table can have only one primary key, so the old PK_SourceIndexes_1 is removed
                // first: as an index on VistaDB, and as a constraint on SQL Server.
                if (IsVistaConnection(sFile))
                    sSeq += "DROP INDEX PK_SourceIndexes_1 ON [SourceIndexes];\r\n";
                else
                    sSeq += "Alter Table SourceIndexes DROP CONSTRAINT PK_SourceIndexes_1;\r\n";
                // After this step, duplicate Index values are rejected, and the statement itself
                // fails if duplicates already exist.
                sSeq += "ALTER TABLE [SourceIndexes] ADD CONSTRAINT PK_SourceIndexes PRIMARY KEY ([Index]);\r\n";
                if (IsVistaConnection(sFile))
                {
                    // The seed is the current maximum ID plus one, computed while the script is
                    // built and before any connection here is opened. For example, a maximum of
                    // 120 gives IDENTITY (121, 1), so existing IDs are kept and the next insert
                    // gets 121. The lookup is called with sEnv, not sFile, and any exception it
                    // throws lands in the catch below.
                    sSeq += "ALTER TABLE SourceIndexes ALTER COLUMN ID INT NOT NULL IDENTITY (" + (MaxIDFromTable(sEnv, "SourceIndexes", "ID") + 1).ToString() + ", 1);\r\n";
                }
                else
                {
                    // SQL Server cannot turn an existing column into an identity column with ALTER
                    // COLUMN, so ID is dropped and added again. Existing rows lose their old ID
                    // values and receive new ones starting at 67, whatever values they held
                    // before.
                    sSeq += "ALTER Table [SourceIndexes] DROP COLUMN [ID];\r\n" +
                            "ALTER TABLE [SourceIndexes] ADD [ID] INT NOT NULL IDENTITY (67, 1);\r\n";
                }
                // The unique descending index on Files.ID fails if Files has duplicate IDs or if
                // IX_Files_Desc already exists.
                sSeq += "CREATE UNIQUE INDEX IX_Files_Desc  On Files([ID] Desc);\r\n";

                // The whole script runs in one ExecuteNonQuery. Statements that completed before a
                // failing one stay applied, and the version update is skipped.
                if (IsVistaConnection(sFile))
                {
                    using (var cmdVista = new VistaDBCommand())
                    {
                        VistaDBConnection vCon = new VistaDBConnection("Data Source='" + sFile + "'");
                        vCon.Open();

                        cmdVista.Connection = vCon;

                        cmdVista.CommandText = sSeq;
                        cmdVista.ExecuteNonQuery();

                        cmdVista.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdVista.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdVista.ExecuteNonQuery();

                        vCon.Dispose();
                    }
                }
                else
                {
                    using (var cmdSQL = new SqlCommand())
                    {
                        SqlConnection sCon = new SqlConnection(sFile);
                        sCon.Open();
                        cmdSQL.Connection = sCon;

                        cmdSQL.CommandText = sSeq;
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdSQL.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdSQL.ExecuteNonQuery();

                        sCon.Dispose();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Logged under this method's name; the caller is not told whether the schema or
                // the version changed.
                LogError("ChangeDB27to28", ex);
            }
        }
        
        private static void ChangeDB28to29(string sFile, string NewVer)
        {
            // Makes UserLog.UserName a non-nullable nvarchar(255). It fails if any row has a null
            // UserName. On SQL Server it also fails if any existing value is longer than 255
            // characters.
            string sSeq = "ALTER TABLE [UserLog] ALTER COLUMN [UserName] NVARCHAR(255) NOT NULL;";
            try
            {
                if (IsVistaConnection(sFile))
                {
                    using (var cmdVista = new VistaDBCommand())
                    {
                        VistaDBConnection vCon = new VistaDBConnection("Data Source='" + sFile + "'");
                        vCon.Open();

                        cmdVista.Connection = vCon;

                        cmdVista.CommandText = sSeq;
                        cmdVista.ExecuteNonQuery();

                        cmdVista.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdVista.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdVista.ExecuteNonQuery();

                        vCon.Dispose();
                    }
                }
                else
                {
                    using (var cmdSQL = new SqlCommand())
                    {
                        SqlConnection sCon = new SqlConnection(sFile);
                        sCon.Open();
                        cmdSQL.Connection = sCon;

                        cmdSQL.CommandText = sSeq;
                        cmdSQL.ExecuteNonQuery();

                        cmdSQL.Parameters.AddWithValue("@NewVer", NewVer);
                        cmdSQL.CommandText = "Update Configuration Set [Value]= @NewVer Where [Name] = 'DBVersion'";
                        cmdSQL.ExecuteNonQuery();

                        sCon.Dispose();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Logged under this method's name; not rethrown.
                LogError("ChangeDB28to29", ex);
            }
        }
    }
}
