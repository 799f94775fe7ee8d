/*
 * Runs single-value queries (a lookup, a row count, a highest ID) against either a VistaDB or a
 * SQL Server database, and keeps a list of recent search queries in the registry for a combo box.
 * Each database helper has overloads that take a connection by ref, which they open if closed and
 * then leave open, and an overload that takes a connection string, where IsVistaConnection picks
 * the provider. Most failures are logged through LogError and returned as marker values (null,
 * -999, -1) rather than thrown. The search half turns an advanced query typed in a combo box into
 * Windows Search SQL. It then routes the query list through ShowFiles and SaveFiles so the combo
 * box and the FilePath registry slots stay in step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using VistaDB;
using VistaDB.Provider;
using Microsoft.Win32;
using log4net;
using SearchAPILib;
using System.Management;
using Global;
using System.Linq;
using System.Globalization;

namespace Global
{
    public static partial class Common
    {
        #region Lookup Functions
        /// <summary>
        /// Returns, as text, the OutputField value of a row whose LookupField equals LookupValue.
        /// Table and field names go into the SQL text as given; only the value is passed as a
        /// parameter. When no row matches, ExecuteScalar returns null and the ToString call throws,
        /// so that case is logged and returns null, the same as a database error.
        /// </summary>
        public static string LookupString(ref SqlConnection sqlConnection, string Table, string LookupField, string LookupValue, string OutputField)
        {
            string SQL = "";
            string sLookupString = "";

            try
            {
                logger.Debug("LookupString Begin");

                // Only a Closed connection is opened here; a connection in any other state is used
                // as it is and is not closed afterwards.
                if (sqlConnection.State == ConnectionState.Closed)
                {
                    sqlConnection.Open();
                }

                SqlCommand command = new SqlCommand();
                command.Connection = sqlConnection;
                command.CommandType = CommandType.Text;

                // Example: Table "Users", LookupField "Id" and OutputField "Name" give "select
                // Name from Users where Id = @LookupValue".
                SQL = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";
                command.CommandText = SQL;
                command.Parameters.AddWithValue("@LookupValue", LookupValue);

                // If several rows match, only the first column of the first row returned is used.
                sLookupString = command.ExecuteScalar().ToString();

                logger.Debug("LookupString End");
                return sLookupString;
            }

            catch (Exception ex1)
            {
                // The log line carries the data source, the SQL text and the value, so a failed
                // lookup can be traced to its inputs.
                LogError("LookupString Error ", ex1, "Conn = " + sqlConnection.DataSource + " Command = " + SQL + "Lookup Value = " + LookupValue);
                logger.Debug("LookupString End Error");
                return null;
            }
        }

        /// <summary>
        /// VistaDB variant that converts the first result to int. If no row matches, the result is
        /// null, and Convert.ToInt32 turns it into 0 without an error. A DBNull value or
        /// non-numeric text throws and ends in -999, so callers must tell 0 and -999 apart.
        /// </summary>
        public static int LookupInteger(ref VistaDBConnection sqlConnection, string Table, string LookupField, string LookupValue, string OutputField)
        {
            try
            {
                logger.Debug("LookupInteger Begin");

                if (sqlConnection.State == ConnectionState.Closed)
                {
                    sqlConnection.Open();
                }

                VistaDBCommand command = new VistaDBCommand();
                command.Connection = sqlConnection;
                command.CommandType = CommandType.Text;

                command.CommandText = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";
                command.Parameters.AddWithValue("@LookupValue", LookupValue);

                int iLookupInteger = Convert.ToInt32(command.ExecuteScalar());

                logger.Debug("LookupInteger End");

                return iLookupInteger;
            }

            catch (Exception ex1)
            {
                LogError("LookupInteger Error ", ex1);
                logger.Debug("LookupInteger Error");
                // -999 is the failure marker returned by every LookupInteger overload.
                return -999;
            }
        }

        /// <summary>
        /// SQL Server counterpart of the VistaDB overload above, with the same results: 0 when no
        /// row matches and -999 on failure. It logs the end and the error but not the start.
        /// </summary>
        public static int LookupInteger(ref System.Data.SqlClient.SqlConnection sqlConnection, string Table, string LookupField, string LookupValue, string OutputField)
        {
            try
            {
                if (sqlConnection.State == ConnectionState.Closed)
                {
                    sqlConnection.Open();
                }

                System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand();
                command.Connection = sqlConnection;
                command.CommandType = CommandType.Text;

                command.CommandText = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";
                command.Parameters.AddWithValue("@LookupValue", LookupValue);

                int iLookupInteger = Convert.ToInt32(command.ExecuteScalar());

                logger.Debug("LookupInteger End");

                return iLookupInteger;
            }

            catch (Exception ex1)
            {
                LogError("LookupInteger Error ", ex1);
                logger.Debug("LookupInteger Error");
                return -999;
            }

        }

        /// <summary>
        /// Opens its own connection for each call, and IsVistaConnection picks the provider. The
        /// connection is disposed when the call ends, on an exception too.
        /// </summary>
        public static int LookupInteger(string sqlConnectionString, string Table, string LookupField, string LookupValue, string OutputField)
        {
            // SQL is declared outside the try so the catch can log the statement that failed. It
            // is still empty if Open fails first.
            string SQL = "";
            int iLookupInteger = -1;

            try
            {
                logger.Debug("LookupInteger Begin");

                // IsVistaConnection decides from the string which connection and command types to
                // use. Both branches build the same statement.
                if (IsVistaConnection(sqlConnectionString))
                {
                    using VistaDBConnection sqlConnection = new VistaDBConnection(sqlConnectionString);
                    sqlConnection.Open();

                    VistaDBCommand command = new VistaDBCommand();
                    command.Connection = sqlConnection;
                    command.CommandType = CommandType.Text;

                    SQL = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";
                    command.CommandText = SQL;
                    command.Parameters.AddWithValue("@LookupValue", LookupValue);

                    iLookupInteger = Convert.ToInt32(command.ExecuteScalar());

                    sqlConnection.Dispose();

                    logger.Debug("LookupInteger End");
                    return iLookupInteger;
                }
                else
                {
                    using System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(sqlConnectionString);
                    sqlConnection.Open();

                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand();
                    command.Connection = sqlConnection;
                    command.CommandType = CommandType.Text;

                    SQL = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";
                    command.CommandText = SQL;
                    command.Parameters.AddWithValue("@LookupValue", LookupValue);

                    iLookupInteger = Convert.ToInt32(command.ExecuteScalar());

                    logger.Debug("LookupInteger End");

                    sqlConnection.Dispose();
                    return iLookupInteger;
                }

            }

            catch (Exception ex1)
            {
                // The catch covers both branches, Open included, so a bad connection string also
                // yields -999.
                LogError("LookupInteger Error ", ex1, SQL);
                logger.Debug("LookupInteger Error");
                return -999;

            }
        }

        /// <summary>
        /// Connection-string variant of LookupString that opens and disposes its own connection on
        /// each call. Each provider branch has its own try, so Open failures are caught too and
        /// give null.
        /// </summary>
        public static string LookupString(string sqlConnectionString, string Table, string LookupField, string LookupValue, string OutputField)
        {
            string SQL = "";
            string sLookupString = "";

            logger.Debug("LookupString Begin");

            if (IsVistaConnection(sqlConnectionString))
            {
                try
                {
                    using VistaDBConnection sqlConnection = new VistaDBConnection(sqlConnectionString);
                    sqlConnection.Open();

                    VistaDBCommand command = new VistaDBCommand();
                    command.Connection = sqlConnection;
                    command.CommandType = CommandType.Text;

                    SQL = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";

                    command.CommandText = SQL;
                    command.Parameters.AddWithValue("@LookupValue", LookupValue);

                    sLookupString = command.ExecuteScalar().ToString();

                    sqlConnection.Dispose();

                    logger.Debug("LookupString End");

                    return sLookupString;
                }

                catch (Exception ex1)
                {
                    // When no row matches, ExecuteScalar returns null and ToString throws a
                    // NullReferenceException. That case is recognised by its message text and
                    // returns null without logging; any other error is logged first.
                    if (ex1.Message == "Object reference not set to an instance of an object.")
                    {
                        return null;
                    }
                    LogError("LookupString Error ", ex1, SQL);
                    logger.Debug("LookupString End Error");
                    return null;
                }
            }
            else
            {
                try
                {
                    using System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(sqlConnectionString);
                    sqlConnection.Open();

                    System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand();
                    command.Connection = sqlConnection;
                    command.CommandType = CommandType.Text;

                    SQL = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";

                    command.CommandText = SQL;
                    command.Parameters.AddWithValue("@LookupValue", LookupValue);

                    sLookupString = command.ExecuteScalar().ToString();

                    sqlConnection.Dispose();

                    logger.Debug("LookupString End");

                    return sLookupString;

                }

                catch (Exception ex1)
                {
                    // Same no-match handling as the VistaDB branch: the null-result case returns
                    // null silently.
                    if (ex1.Message == "Object reference not set to an instance of an object.")
                    {
                        return null;
                    }
                    LogError("LookupString Error ", ex1, SQL);
                    logger.Debug("LookupString End Error");
                    return null;

                }

            }
        }
        #endregion

        #region Count Records
        /// <summary>
        /// Counts rows in Table. sWhere is appended straight after the table name, so it must carry
        /// its own leading space and keyword, e.g. " where Status = 1". A non-empty sWhere2 is
        /// joined with " And ". For example, Orders, " where Status = 1" and "Region = 2" give
        /// "select Count(*) from Orders where Status = 1 And Region = 2". Any failure returns -1.
        /// </summary>
        public static int RecordsInTable(ref VistaDBConnection sqlConnection, string Table, string sWhere = "", string sWhere2 = "", bool bDoubleApostrophes = false)
        {
            try
            {
                // With bDoubleApostrophes set, apostrophes inside each clause's quoted value are
                // doubled before the SQL is built; see ApostropheProcess.
                if (sWhere != "")
                {
                    if (bDoubleApostrophes == true)
                    {
                        sWhere = ApostropheProcess(sWhere);
                    }
                }

                if (sWhere2 != "")
                {
                    if (bDoubleApostrophes == true)
                    {
                        sWhere2 = ApostropheProcess(sWhere2);
                    }
                }

                logger.Debug("RecordsInTable Begin");

                if (sqlConnection.State == ConnectionState.Closed)
                {
                    sqlConnection.Open();
                }

                VistaDBCommand command = new VistaDBCommand();

                // This 600-second value is replaced by GetTimeout before the query runs.
                command.CommandTimeout = 600;

                command.Connection = sqlConnection;
                command.CommandType = CommandType.Text;

                if (sWhere2 == "")
                {
                    command.CommandText = "select Count(*) from " + Table + sWhere;
                }
                else
                {
                    command.CommandText = "select Count(*) from " + Table + sWhere + " And " + sWhere2;
                }
                command.CommandTimeout = GetTimeout();
                int Records = Convert.ToInt32(command.ExecuteScalar());

                command.Dispose();

                logger.Debug("RecordsInTable End");

                return Records;
            }

            catch (Exception ex1)
            {

                LogError("RecordsInTable Error", ex1, "Query = select Count(*) from " + Table + sWhere);
                logger.Debug("RecordsInTable End Error");
                return -1;
            }
        }

        /// <summary>
        /// Doubles every apostrophe between the first and the last apostrophe of the clause and
        /// keeps those two as the quote delimiters. Example: in " where Name = 'O'Brien'" the
        /// middle text O'Brien becomes O''Brien, giving " where Name = 'O''Brien'". The clause is
        /// expected to end with its closing apostrophe, since text after it is not copied.
        /// </summary>
        private static string ApostropheProcess(string sWhere)
        {
            try
            {
                int iApostrophe = sWhere.IndexOf("'");

                // A clause with no apostrophe has no quoted value and is returned unchanged.
                if (iApostrophe == -1)//no apostrophe was found
                {
                    return sWhere;
                }
                else
                {
                    int iLastApostrophe = sWhere.LastIndexOf("'");
                    string sStart = sWhere.Substring(0, iApostrophe + 1);
                    // With only one apostrophe, the first and last indexes are equal and the
                    // length passed here is -1. Substring then throws, and the catch returns the
                    // clause unchanged.
                    sStart = sStart + sWhere.Substring(iApostrophe + 1, iLastApostrophe - iApostrophe - 1).Replace("'", "''");
                    sStart = sStart + "'";
                    return sStart;
                }
            }
            catch (Exception ex1)
            {
                LogError("ApostropheProcess", ex1);
                return sWhere;
            }
        }


        /// <summary>
        /// SQL Server version of the VistaDB overload above. Here a space is inserted after the
        /// table name, so sWhere may start with "where" directly.
        /// </summary>
        public static int RecordsInTable(ref System.Data.SqlClient.SqlConnection sqlConnection, string Table, string sWhere = "", string sWhere2 = "", bool bDoubleApostrophes = false)
        {
            try
            {
                logger.Debug("RecordsInTable Begin");

                if (sqlConnection.State == ConnectionState.Closed)
                    sqlConnection.Open();

                System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand();
                command.CommandTimeout = 600;

                command.Connection = sqlConnection;
                command.CommandType = CommandType.Text;

                if (sWhere != "")
                {
                    if (bDoubleApostrophes == true)
                    {
                        sWhere = ApostropheProcess(sWhere);
                    }
                }

                if (sWhere2 != "")
                {
                    if (bDoubleApostrophes == true)
                    {
                        sWhere2 = ApostropheProcess(sWhere2);
                    }
                }

                if (sWhere2 == "")
                {
                    command.CommandText = "select Count(*) from " + Table + " " + sWhere;
                }
                else
                {
                    command.CommandText = "select Count(*) from " + Table + " " + sWhere + " And " + sWhere2;
                }

                command.CommandTimeout = GetTimeout();

                int Records = Convert.ToInt32(command.ExecuteScalar());

                command.Dispose();

                logger.Debug("RecordsInTable End");

                return Records;
            }

            catch (Exception ex1)
            {

                LogError("RecordsInTable Error", ex1, "Query = select Count(*) from " + Table + " " + sWhere);
                logger.Debug("RecordsInTable End Error");
                return -1;
            }
        }

        /// <summary>
        /// Connection-string variant whose bShowErrorScreen flag is passed on to LogError. For SQL
        /// Server it opens and disposes its own connection. For VistaDB it does not open the given
        /// string: it reuses the shared LocalConnectionVDB when the string matches it, and
        /// otherwise uses sEnvNetwork, which may itself point to VistaDB or to SQL Server.
        /// </summary>
        public static int RecordsInTable(string sqlConnectionString, string Table, string sWhere = "", string sWhere2 = "", bool bShowErrorScreen = true, bool bDoubleApostrophes = false)
        {
            try
            {
                logger.Debug("RecordsInTable Begin");

                if (sWhere != "")
                {
                    if (bDoubleApostrophes == true)
                    {
                        sWhere = ApostropheProcess(sWhere);
                    }
                }

                if (sWhere2 != "")
                {
                    if (bDoubleApostrophes == true)
                    {
                        sWhere2 = ApostropheProcess(sWhere2);
                    }
                }

                if (IsVistaConnection(sqlConnectionString))
                {
                    VistaDBCommand command = new VistaDBCommand();
                    command.CommandTimeout = 600;

                    //code to remove duplicate slashes
                    string sConnectionStringClean = sqlConnectionString.Replace("'", "");
                    // After the apostrophes and doubled backslashes are removed, the string must
                    // equal LocalConnectionVDB.ConnectionString exactly, case included. Any
                    // difference sends the count to the network connection.
                    sConnectionStringClean = sConnectionStringClean.Replace(@"\\", @"\");

                    if (sConnectionStringClean == LocalConnectionVDB.ConnectionString)
                    {
                        if (LocalConnectionVDB.State == ConnectionState.Closed)
                        {
                            LocalConnectionVDB.Open();
                        }

                        command.Connection = LocalConnectionVDB;
                    }
                    else //network connection
                    {
                        // The network target is the shared sEnvNetwork string, not the string
                        // passed in. If it is a VistaDB string, the shared NetworkConnectionVDB is
                        // opened on demand and left open.
                        if (IsVistaConnection(sEnvNetwork))
                        {
                            if (NetworkConnectionVDB.State == ConnectionState.Closed)
                            {
                                NetworkConnectionVDB.Open();
                            }

                            command.Connection = NetworkConnectionVDB;
                        }
                        else
                        {
                            // When the network database is SQL Server, the count runs on a new
                            // connection built from sEnvNetwork and returns from here. The VistaDB
                            // command set up above is not used.
                            System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection(sEnvNetwork);
                            sqlConnection.Open();

                            System.Data.SqlClient.SqlCommand cmdSQl = new System.Data.SqlClient.SqlCommand();

                            cmdSQl.Connection = sqlConnection;
                            cmdSQl.CommandType = CommandType.Text;

                            if (sWhere2 == "")
                                cmdSQl.CommandText = "select Count(*) from " + Table + " " + sWhere;
                            else
                                cmdSQl.CommandText = "select Count(*) from " + Table + " " + sWhere + " And " + sWhere2;

                            // This command's timeout comes from GetTimeout, while the VistaDB
                            // command below keeps the 600 seconds set when it was created.
                            cmdSQl.CommandTimeout = GetTimeout();

                            int recordsFromSQL = Convert.ToInt32(cmdSQl.ExecuteScalar());

                            command.Dispose();

                            logger.Debug("RecordsInTable End");

                            return recordsFromSQL;
                        }
                    }

                    command.CommandType = CommandType.Text;


                    // As in the ref VistaDB overload, sWhere follows the table name with no space
                    // between them.
                    command.CommandText = "select Count(*) from " + Table + sWhere;


                    int Records = Convert.ToInt32(command.ExecuteScalar());

                    command.Dispose();

                    logger.Debug("RecordsInTable End");

                    return Records;
                }
                else
                {
                    int Records = 0;
                    string sCommand = "";

                    if (sWhere2 == "")
                        sCommand = "select Count(*) from " + Table + " " + sWhere;
                    else
                        sCommand = "select Count(*) from " + Table + " " + sWhere + " And " + sWhere2;

                    using (SqlConnection connection =
                    new SqlConnection(sqlConnectionString)
                    )
                    using (SqlCommand command =
                      new SqlCommand(sCommand, connection))
                    {
                        connection.Open();
                        command.CommandTimeout = GetTimeout();
                        // SQL Server's Count(*) is an int, so the direct unboxing cast holds.
                        Records = (int)command.ExecuteScalar();
                    }

                    logger.Debug("RecordsInTable End");

                    return Records;
                }
            }

            catch (Exception ex1)
            {

                // A failure in either provider path lands here and returns -1, which cannot be
                // mistaken for a real count.
                LogError("RecordsInTable Error", ex1, "Query = select Count(*) from " + Table + sWhere, "Error", bShowErrorScreen);
                logger.Debug("RecordsInTable End Error");
                return -1;
            }
        }
        #endregion

        #region File Access
        /// <summary>
        /// Tests whether spath can be read by opening a read-only stream and closing it again. A
        /// failure whose message contains "used by another process" still counts as readable,
        /// because the file exists but is locked. Any other failure, such as a missing file or no
        /// permission, returns false. That failure is logged only when the shared bDebug flag and
        /// bFlagNotFoundError are both true.
        /// </summary>
        public static bool FileReadAccess(string spath, bool bFlagNotFoundError = true)
        {
            try
            {
                FileStream filestream = new FileStream(spath, FileMode.Open, FileAccess.Read, FileShare.Read);

                filestream.Close();
                filestream.Dispose();

                return true;
            }

            catch (Exception e)
            {
                if (e.Message.IndexOf("used by another process") == -1)//other error
                {
                    if (bDebug == true)
                    {
                        if (bFlagNotFoundError == true)
                        {
                            LogError("FileReadAccess error", e, "", "Error", true);
                        }
                    }

                    return false;
                }
                else //error because file in use, therefore is true
                {
                    return true;
                }
            }
        }
        #endregion

        #region Max ID Fuctions
        /// <summary>
        /// Returns the largest FieldName value in TableName on a connection it opens and disposes
        /// itself. An empty table gives 0 and a failed query gives -1. Open sits outside the try
        /// blocks, so a connection failure throws to the caller instead of returning -1.
        /// </summary>
        public static int MaxIDFromTable(string connectionString, string TableName, string FieldName)
        {
            DataTable dtSearch = new DataTable("Results");

            if (IsVistaConnection(connectionString))
            {
                using (VistaDBConnection conn = new VistaDBConnection(connectionString))
                {
                    conn.Open();

                    // Example: TableName "Orders" and FieldName "Id" give "Select Max(Id) As
                    // MaxVal from Orders".
                    using (VistaDBCommand cmdSQL = new VistaDBCommand("Select Max(" + FieldName + ") As MaxVal from " + TableName, conn))
                    {
                        try
                        {
                            int iMaxID = 0;

                            // An empty table gives DBNull, whose conversion throws and leaves
                            // 0. A failed query goes to the catch below.
                            try
                            {
                                iMaxID = Convert.ToInt32(cmdSQL.ExecuteScalar());

                            }
                            catch (InvalidCastException)
                            {

                            }


                            conn.Dispose();

                            return iMaxID;

                        }

                        catch (Exception ex1)
                        {
                            LogError("MaxIDFromTable error", ex1);
                            return -1;
                        }
                    }
                }
            }

            else
            {
                using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connectionString))
                {
                    conn.Open();

                    using (System.Data.SqlClient.SqlCommand cmdSQL = new System.Data.SqlClient.SqlCommand("Select Max(" + FieldName + ") As MaxVal from " + TableName, conn))
                    {
                        try
                        {
                            int iMaxID = 0;

                            try
                            {
                                // As in the VistaDB branch, the DBNull from an empty table is
                                // swallowed and leaves 0.
                                iMaxID = Convert.ToInt32(cmdSQL.ExecuteScalar());

                            }
                            catch (InvalidCastException)
                            {

                            }


                            conn.Dispose();

                            return iMaxID;

                        }

                        catch (Exception ex1)
                        {
                            LogError("MaxIDFromTable error", ex1);
                            return -1;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Works on the caller's VistaDB connection and opens it if closed. Instead of Max, it
        /// takes the first row of the bracketed field sorted descending. An empty table gives a
        /// null result, which NullToEmpty turns into an empty string and so into 0.
        /// </summary>
        public static int MaxIDFromTable(ref VistaDBConnection VDBConnection, string TableName, string FieldName)
        {
            System.Data.DataTable dtSearch = new System.Data.DataTable("Results");

            if (VDBConnection.State == ConnectionState.Closed)
            {
                VDBConnection.Open();
            }


            using (VistaDBCommand cmdSQL = new VistaDBCommand("Select top 1 [" + FieldName + "]  from " + TableName + " Order By [" + FieldName + "] Desc", VDBConnection))
            {
                try
                {
                    int iMaxID = 0;

                    string sMaxID = NullToEmpty((cmdSQL.ExecuteScalar()));

                    cmdSQL.Dispose();

                    if (sMaxID != "")
                    {
                        // Text that is not an integer, such as "3.5", makes Convert.ToInt32 throw
                        // a FormatException, which ends in -1.
                        iMaxID = Convert.ToInt32(sMaxID);
                    }
                    else
                    {
                        iMaxID = 0;
                    }


                    GC.Collect();

                    return iMaxID;

                }

                catch (Exception ex1)
                {
                    // If the shared connection is busy with an open reader, the query is retried
                    // through the connection-string overload on a new connection built from sEnv +
                    // dbLogin. That overload's result, -1 included, is returned as it is.
                    if (ex1.Message.IndexOf("There is already an open DataReader") != -1)
                    {
                        return MaxIDFromTable(sEnv + dbLogin, TableName, FieldName);
                    }
                    else
                    {
                        LogError("MaxIDfromTable Error", ex1, TableName + " " + FieldName, "Error", false);
                        GC.Collect();
                        return -1;
                    }
                }
            }
        }

        /// <summary>
        /// SQL Server counterpart of the overload above, using MAX over the bracketed field. Like
        /// the VistaDB version, it returns 0 for an empty table, returns -1 on failure and retries
        /// when a reader is already open.
        /// </summary>
        public static int MaxIDFromTable(ref System.Data.SqlClient.SqlConnection SQLConnection, string TableName, string FieldName)
        {
            System.Data.DataTable dtSearch = new System.Data.DataTable("Results");

            if (SQLConnection.State == ConnectionState.Closed)
            {
                SQLConnection.Open();
            }

            using (System.Data.SqlClient.SqlCommand cmdSQL = new System.Data.SqlClient.SqlCommand("Select MAX([" + FieldName + "])  from " + TableName, SQLConnection))
            {
                try
                {
                    int iMaxID = 0;

                    string sMaxID = NullToEmpty((cmdSQL.ExecuteScalar()));

                    cmdSQL.Dispose();

                    if (sMaxID != "")
                    {
                        iMaxID = Convert.ToInt32(sMaxID);
                    }
                    else
                    {
                        iMaxID = 0;
                    }


                    GC.Collect();

                    return iMaxID;

                }

                catch (Exception ex1)
                {
                    if (ex1.Message.IndexOf("There is already an open DataReader") != -1)
                    {
                        return MaxIDFromTable(sEnv + dbLogin, TableName, FieldName);
                    }
                    else
                    {
                        LogError("MaxIDfromTable Error", ex1, TableName + " " + FieldName, "Error", false);
                        GC.Collect();
                        return -1;
                    }
                }
            }




        }

        #endregion

        #region SearchAPI Functions
        /// <summary>
        /// Adjusts the advanced query in cbo to the store named by the SearchStores registry value
        /// and asks the Windows Search SYSTEMINDEX catalog for matching SQL. It returns the part of
        /// that SQL from FROM onward, or an empty string for an empty query or any failure. The
        /// FROM part is stored in AdvancedSearchQuery and the query text in UserQuery. The query is
        /// added to the front of FileInfos, which is kept to NumFiles entries, and ShowFiles then
        /// refreshes the combo box and the registry.
        /// </summary>
        public static string DoSearch2(ComboBox cbo, List<QueryItem> FileInfos, string ApplicationName, int NumFiles, CSearchManager cManager)
        {
            string sSQL = "";
            if (cbo.Text == "")
            {
                MessageBox.Show("No advanced query specified");
                return "";
            }
            else
            {
                string sAQS = cbo.Text;

                if (AppNameKey.GetValue("SearchStores").ToString() == "Emails")
                {
                    if (sAQS.IndexOf("store:file ") == 0)
                    {
                        // 11 is the length of "store:file " including its space. For example,
                        // "store:file budget" becomes "budget" and is then prefixed to give
                        // "store:mapi budget".
                        sAQS = sAQS.Substring(11);
                    }
                    if (sAQS.IndexOf("store:mapi") == -1)
                    {
                        sAQS = "store:mapi " + sAQS;
                    }
                }
                else if (AppNameKey.GetValue("SearchStores").ToString() == "Files")
                {
                    if (sAQS.IndexOf("store:mapi ") == 0)
                    {
                        sAQS = sAQS.Substring(11);
                    }
                    if (sAQS.IndexOf("store:file") == -1)
                    {
                        sAQS = "store:file " + sAQS;
                    }
                }
                else if (AppNameKey.GetValue("SearchStores").ToString() == "All")
                {
                    // For "All", each store prefix is removed in turn when it leads the query, and
                    // no prefix is added.
                    if (sAQS.IndexOf("store:mapi ") == 0)
                    {
                        sAQS = sAQS.Substring(11);
                    }
                    if (sAQS.IndexOf("store:file ") == 0)
                    {
                        sAQS = sAQS.Substring(11);
                    }
                }

                // The adjusted text is written back, so both the list entry and the generated SQL
                // use it.
                cbo.Text = sAQS;

                ////Search API
                cHelper = cManager.GetCatalog("SYSTEMINDEX").GetQueryHelper();
                ////This is the only column likely to be fetched.
                cHelper.QuerySelectColumns = "\"System.ItemNameDisplay\"";

                try
                {
                    bool blFileInfo = false;

                    // blFileInfo records whether the trimmed query is already in the list, so it
                    // is not inserted twice.
                    if (FileInfos != null)
                    {
                        for (int i = 0; i < FileInfos.Count; i++)
                        {
                            if (cbo.Text.Trim() == FileInfos[i].Item.Trim())
                            {
                                blFileInfo = true;
                                break;
                            }
                        }
                    }

                    sSQL = cHelper.GenerateSQLFromUserQuery(cbo.Text);
                    // If the generated SQL has no "FROM", IndexOf gives -1 and Substring throws,
                    // which ends in the catch with an empty result.
                    int n = sSQL.IndexOf("FROM");
                    string s = sSQL.Substring(n);

                    UserQuery = cbo.Text;
                    AdvancedSearchQuery = s;

                    // When the list already holds NumFiles entries, the last one, which is the
                    // oldest, is removed first through RemoveFile. That call also rewrites the
                    // combo box and the registry.
                    if (FileInfos.Count == NumFiles && FileInfos.Count != 0)
                    {
                        RemoveFile(FileInfos[FileInfos.Count - 1].Item, cbo, FileInfos, ApplicationName, NumFiles);
                    }

                    if (blFileInfo == false)
                    {
                        // New queries go to index 0 with the current time, so the list runs newest
                        // first.
                        FileInfos.Insert(0, new QueryItem(cbo.Text.Trim(), DateTime.Now));
                    }

                    bStop = false;

                    ShowFiles(cbo, FileInfos, ApplicationName, NumFiles);

                    return s;
                }

                catch (Exception ex1)
                {
                    LogError("DoSearch2 Error", ex1);
                    return "";
                }

            }
        }

        /// <summary>
        /// Appends up to NumFiles saved entries to FileInfos from the registry settings FilePath0,
        /// FilePath1 and so on. Each setting is a two-string array of query text and date text.
        /// Empty slots are skipped, and the list is not cleared first.
        /// </summary>
        public static void LoadFiles(string ApplicationName, ComboBox cbo, List<QueryItem> FileInfos, int NumFiles)
        {
            for (int i = 0; i < NumFiles; i++)
            {
                string[] valuesDefault = new string[2];

                object values;
                if (i == 0)
                {
                    values = RegistryTools.GetSetting(ApplicationName, "FilePath" + "0", valuesDefault);
                }

                values = RegistryTools.GetSetting(ApplicationName, "FilePath" + i.ToString(), valuesDefault);
                // Element 0 is the query text; an empty string marks an unused slot.
                string sPath = ToStringArray(values)[0];

                if (sPath != "")
                {
                    // The formats are tried in order, so a value that fits both a month-first and
                    // a day-first pattern is read month-first. Date text that matches none of them
                    // throws a FormatException, which is not caught here.
                    string[] formats = {
                    "MM/dd/yyyy hh:mm:ss",
                    "MM/dd/yyyy hh:mm:ss tt",
                    "M/d/yyyy h:mm:ss tt",
                    "dd/MM/yyyy HH:mm:ss",
                    "dd/MM/yyyy HH:mm:ss tt",
                    "d/M/yyyy H:mm:ss tt",
                    "d/M/yyyy H:mm:ss",
                    "dd/MM/yyyy hh:mm:ss",
                    "dd/MM/yyyy hh:mm:ss tt",
                    "d/M/yyyy h:mm:ss tt",
                    "d/M/yyyy h:mm:ss"
                    };

                    FileInfos.Add(new QueryItem(sPath, DateTime.ParseExact(ToStringArray(values)[1], formats,
                                                               System.Globalization.CultureInfo.CurrentCulture,
                                                                System.Globalization.DateTimeStyles.None)));
                }
            }
        }

        /// <summary>
        /// Reports whether FileName is stored in any registry slot numbered 0 to NumFiles - 1. The
        /// comparison is exact and case-sensitive.
        /// </summary>
        public static bool IsFileInRegistry(string FileName, string ApplicationName, int NumFiles)
        {
            string[] valuesDefault = new string[2];

            for (int i = 0; i < NumFiles; i++)
            {
                object values = RegistryTools.GetSetting(ApplicationName, "FilePath" + i.ToString(), valuesDefault);
                string sPath = ToStringArray(values)[0];

                if (sPath == FileName)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Rebuilds FileInfos from two registry keys. For each slot it reads ApplicationName1 and,
        /// when ApplicationName2 is not empty, the same slot of ApplicationName2, then merges the
        /// entries by path. It keeps the NumFiles newest by date, shows them in cbo and saves them
        /// under ApplicationName3.
        /// </summary>
        public static void LoadFiles2(string ApplicationName1, string ApplicationName2, string ApplicationName3, ComboBox cbo, List<QueryItem> FileInfos, int NumFiles)
        {
            Dictionary<string, DateTime> dic = new Dictionary<string, DateTime>();

            FileInfos.Clear();

            for (int i = 0; i < NumFiles; i++)
            {
                string[] valuesDefault = new string[2];

                object values = RegistryTools.GetSetting(ApplicationName1, "FilePath" + i.ToString(), valuesDefault);
                string sPath = ToStringArray(values)[0];

                if (sPath != "")
                {
                    // Dates from the first key are parsed day-first as en-GB, while dates from the
                    // second key use the current culture. Date text that cannot be parsed throws
                    // out of the method.
                    DateTime dtm = DateTime.Parse(ToStringArray(values)[1], new CultureInfo("en-GB"), System.Globalization.DateTimeStyles.None);
                    try
                    {

                        // A path already in the dictionary makes Add throw, and that exception is
                        // swallowed. The first date read for a path is therefore kept, with both
                        // keys read for slot 0 before either is read for slot 1.
                        dic.Add(sPath, dtm);
                    }
                    catch
                    {

                    }
                }

                if (ApplicationName2 != "")
                {
                    object values2 = RegistryTools.GetSetting(ApplicationName2, "FilePath" + i.ToString(), valuesDefault);
                    string sPath2 = ToStringArray(values2)[0];
                    if (sPath2 != "")
                    {
                        DateTime dtm = DateTime.Parse(ToStringArray(values2)[1]);
                        try
                        {
                            dic.Add(sPath2, dtm);
                        }
                        catch
                        {

                        }
                    }
                }


            }

            // With two keys the dictionary can hold up to twice NumFiles entries. Sorting newest
            // first and counting below copies only the NumFiles newest.
            var sortdic = dic.OrderByDescending(entry => entry.Value);


            int iCount = 0;

            foreach (KeyValuePair<string, DateTime> entry in sortdic)
            {
                
                if (iCount < NumFiles)
                {
                    try
                    {
                        FileInfos.Add(new QueryItem(entry.Key.ToString(), entry.Value));
                    }
                    catch
                    {
                        FileInfos.Add(new QueryItem(entry.Key.ToString(), DateTime.Parse(entry.Value.ToString(), new CultureInfo("en-GB"), System.Globalization.DateTimeStyles.None)));
                    }
                }

                iCount++; 
            }


            ShowFiles(cbo, FileInfos, ApplicationName3, NumFiles);
        }

        /// <summary>
        /// Refills the combo box from FileInfos in list order and then saves the list, so each
        /// display change also rewrites the registry slots. A null list leaves the combo box empty
        /// and clears the slots.
        /// </summary>
        public static void ShowFiles(ComboBox cbo, List<QueryItem> FileInfos, string ApplicationName, int NumFiles)
        {
            cbo.Items.Clear();

            if (FileInfos != null)
            {
                for (int i = 0; i < FileInfos.Count; i++)
                {
                    cbo.Items.Add(FileInfos[i].Item);
                }
            }

            SaveFiles(ApplicationName, FileInfos, NumFiles);
        }

        /// <summary>
        /// Deletes the slots numbered 0 to NumFiles - 1 and then writes the list from slot 0
        /// upward, so removed entries do not linger. Each slot holds the item text and
        /// ItemDate.ToString() in the current culture, which LoadFiles later parses with its list
        /// of formats.
        /// </summary>
        public static void SaveFiles(string ApplicationName, List<QueryItem> FileInfos, int NumFiles)
        {
            for (int i = 0; i < NumFiles; i++)
            {
                RegistryTools.DeleteSetting(ApplicationName, "FilePath" + i.ToString());
            }
            int x = 0;

            if (FileInfos != null)
            {
                foreach (QueryItem queryItem in FileInfos)
                {
                    RegistryTools.SaveSetting(ApplicationName, "FilePath" + x.ToString(), new string[] { queryItem.Item, queryItem.ItemDate.ToString() });
                    x++;
                }
            }
        }

        /// <summary>
        /// Removes every entry equal to file_name from the list, then refreshes the combo box and
        /// the registry.
        /// </summary>
        public static void RemoveFile(string file_name, ComboBox cbo, List<QueryItem> FileInfos, string ApplicationName, int NumFiles)
        {
            RemoveFileInfo(file_name, FileInfos);
            ShowFiles(cbo, FileInfos, ApplicationName, NumFiles);
            SaveFiles(ApplicationName, FileInfos, NumFiles);
        }

        public static void RemoveFileInfo(string file_name, List<QueryItem> FileInfos)
        {
            // Walking from the end means RemoveAt only shifts entries that were already checked,
            // so all duplicates go. Example: removing b from [a, b, b] gives [a, b] at i = 2 and
            // then [a] at i = 1.
            for (int i = FileInfos.Count - 1; i >= 0; i--)
            {
                if (FileInfos[i].Item == file_name) FileInfos.RemoveAt(i);
            }
        }
        #endregion
    }
}
