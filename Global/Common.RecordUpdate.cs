/*
 * Builds and runs single-row INSERT, UPDATE, increment and lookup statements, with one overload
 * for a SQL Server connection and one for a VistaDB connection. Table and column names are joined
 * into the SQL text. Values are either formatted into the text (ints, Booleans and DateTimes in
 * RecordUpdate) or passed as @Value, @NewValue, @IncrementValue, @WhereValue or @LookupValue
 * parameters. New IDs for inserts come from MaxIDFromTable plus one, except that KeywordList
 * string inserts share the static KeywordIDMax counter across calls. Errors raised while the built
 * command runs are sent to LogError, and the method returns false or null instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using VistaDB.Provider;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using log4net;
using DocumentFormat.OpenXml.Packaging;

namespace Global
{
    public static partial class Common
    {

        /// <summary>
        /// Inserts one row that sets sField to value and can also set an ID column and a counter
        /// column. It returns true when the command runs without an exception. Only int, string and
        /// DateTime values are accepted. The connection is opened here if it is closed and is not
        /// closed afterwards.
        /// </summary>
        public static bool RecordInsert(ref SqlConnection sqlConnection, string sTable, string sField, object value, string AutoIncField = "", string CounterField = "")
        {
            
            logger.Debug("RecordInsert Begin");

            // The command starts empty. The branches below fill in CommandText, and the connection
            // is attached just before execution.
            SqlCommand sqlCommand = new SqlCommand();
            // Only the Closed state triggers Open; a connection in any other state is used as it
            // is.
            if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
            
            // Any other type, including null, is rejected before any SQL is built or run.
            if (!(value is int) && !(value is string) && !(value is DateTime))
            {
                // MessageBox.Show is modal, so the call waits for the user before returning false.
                MessageBox.Show("RecordInsert - inserted object type is not int, string or DateTime");
                return false;
            }
            else
            {
                if (value is int)
                {
                    // With no AutoIncField, only sField is written, and the int goes straight into
                    // the SQL text rather than into a parameter.
                    if (AutoIncField == "")
                    {
                        sqlCommand.CommandText = "Insert Into " + sTable +
                                                 "(" + sField +
                                                 ") Values (" + Convert.ToInt32(value) + ")";
                    }
                    else
                    {
                        // The next ID is the table's current maximum in AutoIncField plus one, so
                        // if MaxIDFromTable returns 41 the row gets 42. This int path never uses
                        // the KeywordIDMax counter, even for KeywordList, and it ignores
                        // CounterField.
                        int MaxIDFromTableInt = MaxIDFromTable(ref sqlConnection, sTable, AutoIncField) + 1;
                        sqlCommand.CommandText = "Insert Into " + sTable +
                                                 " (" + sField + "," + AutoIncField + ") Values (" + Convert.ToInt32(value) + "," + MaxIDFromTableInt.ToString() + ")";
                    }
                }

                // The bitwise | evaluates both type tests but gives the same result as || here,
                // because value has only one runtime type.
                if (value is string | value is DateTime)
                {
                    // A DateTime is passed as a date, so the stored value does not depend on the
                    // current culture's date format.
                    sqlCommand.Parameters.AddWithValue("@Value", value);
                    if (AutoIncField == "")
                    {
                        sqlCommand.CommandText = "Insert Into  " + sTable +
                                                 "(" + sField + ") Values (@Value)";
                    }
                    else
                    {
                        // Zero is only a starting value; both switch branches overwrite it before
                        // it is used.
                        int MaxIDFromTableInt = 0;
                        switch (sTable)
                        {
                            // KeywordList IDs come from the in-memory KeywordIDMax counter, started
                            // from the table's maximum. It is incremented before use, so if it holds
                            // 100 the row gets 101 and the counter stays at 101 for the next insert.
                            case "KeywordList":
                                // The table is queried only while KeywordIDMax is zero. After the
                                // first KeywordList insert, later ones reuse the static counter
                                // without a query.
                                if (KeywordIDMax == 0) KeywordIDMax = MaxIDFromTable(ref sqlConnection, sTable, AutoIncField);
                                KeywordIDMax = KeywordIDMax + 1;
                                MaxIDFromTableInt = KeywordIDMax;
                                break;
                            default:
                                // Every other table reads its maximum afresh on each insert, as in
                                // the int path above.
                                MaxIDFromTableInt = MaxIDFromTable(ref sqlConnection, sTable, AutoIncField) + 1;
                                break;
                        }
                        if (CounterField == "")
                        {
                            sqlCommand.CommandText = "Insert Into " + sTable +
                                                     "(" + sField + "," + AutoIncField + ") Values (@Value," + MaxIDFromTableInt + ")";
                        }
                        else
                        {
                            // With a CounterField, the new row's counter column starts at 1, so a
                            // KeywordList row given ID 101 is stored with count 1.
                            sqlCommand.CommandText = "Insert Into " + sTable +
                                                     "(" + sField + "," + AutoIncField + "," + CounterField + ") Values (@Value," + MaxIDFromTableInt + ",1)";
                        }
                    }
                }

                // The try covers only setup and execution. Errors from Open or MaxIDFromTable
                // above it reach the caller as exceptions instead of a false result.
                try
                {
                    sqlCommand.CommandType = CommandType.Text;
                    // The command text is echoed to the console before execution; it shows
                    // placeholders such as @Value, not the bound values.
                    Console.Write(sqlCommand.CommandText);
                    sqlCommand.Connection = sqlConnection;

                    // ExecuteScalar runs the INSERT. Success is decided only by the absence of an
                    // exception, not by the converted result.
                    int iRecordsAffected = Convert.ToInt32(sqlCommand.ExecuteScalar());
                    logger.Debug("RecordInsert End");
                    return true;
                }
                catch (Exception recordInsertException)
                {
                    // The failing command text goes into the log, and the method returns false
                    // instead of rethrowing.
                    LogError("RecordInsert Error", recordInsertException, "Command = " + sqlCommand.CommandText, "Error");
                    logger.Debug("RecordInsert End Error");
                    return false;
                }
            }
           
        }

        /// <summary>
        /// The connection string is used only to test whether it names a VistaDB database. The
        /// update then runs on the shared NetworkConnectionVDB or NetworkConnection field of
        /// Common, passed by ref.
        /// </summary>
        public static bool RecordUpdate(string ConnectionString, string sTable, string sField, object value, string UpdateField, object newvalue, bool bShowError = false)
        {

            if (IsVistaConnection(ConnectionString))
                return RecordUpdate(ref NetworkConnectionVDB, sTable, sField, value, UpdateField, newvalue, bShowError);
            else
                return RecordUpdate(ref NetworkConnection, sTable, sField, value, UpdateField, newvalue, bShowError);

        }

        /// <summary>
        /// Sets UpdateField to newvalue in every row where sField equals value, and returns true
        /// only if at least one row was affected. Both values must be Boolean, int, string or
        /// DateTime, which gives sixteen combinations, each with its own branch. This overload does
        /// not open the connection; on a closed connection ExecuteNonQuery throws, and the catch
        /// below returns false.
        /// </summary>
        public static bool RecordUpdate(ref SqlConnection SQLConnection, string sTable, string sField, object value, string UpdateField, object newvalue, bool bShowError = false)
        {
            logger.Debug("RecordUpdate Begin");
            // This placeholder is always replaced: once both type checks pass, exactly one of the
            // sixteen branches matches and builds a new command bound to SQLConnection.
            SqlCommand sqlCommand = new SqlCommand();

            // A null value fails every is test and is rejected here through ShowUserError.
            if (!(value is int) && !(value is string) && !(value is DateTime) && !(value is Boolean))
            {
                ShowUserError("RecordUpdate -  object type is not Boolean, int, string or DateTime", "");
                return false;
            }
            else if (!(newvalue is int) && !(newvalue is string) && !(newvalue is DateTime) && !(newvalue is Boolean))
            {
                ShowUserError("RecordUpdate -  new value object type is not Boolean,int, string or DateTime", "");
                return false;
            }
            else
            {
                // Within each group the ifs are independent, but only one runs because newvalue
                // has a single runtime type. Square brackets around table and column names let
                // names with spaces or reserved words through as identifiers.
                if (value is int)
                {
                    if (newvalue is int)
                    {
                        // Ints are written as literals; value 7 and newvalue 3 give Set
                        // [UpdateField] = 3 where [sField] = 7.
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField +"] = " + Convert.ToInt32(newvalue) +
                                                    " where [" + sField + "] = " +Convert.ToInt32(value), SQLConnection);
                    }
                    if (newvalue is string)
                    {
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField+"] = " +
                                                    "@NewValue where [" + sField + "] = " + Convert.ToInt32(value), SQLConnection);
                    }
                    if (newvalue is DateTime)
                    {
                        // DateTimes are written as quoted text in yyyy-MM-dd HH:mm:ss form. The
                        // fraction of a second is dropped, so the stored value keeps whole seconds
                        // only.
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField +
                                                    "] = '" +
                                                    Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") + "' where [" + sField + "] = " + Convert.ToInt32(value), SQLConnection);
                    }
                    // Booleans are written as the quoted text of Boolean.ToString, True or False,
                    // and the server converts that text to the column's type.
                    if (newvalue is Boolean)
                    {
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToBoolean(newvalue) +
                                                    "' where [" + sField + "] = " +Convert.ToInt32(value), SQLConnection);
                    }
                }
                // String values never enter the SQL text; they are bound as @Value after the
                // command is built.
                if (value is string)
                {
                    if (newvalue is int)
                    {
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToInt32(newvalue) +
                                                    " where [" + sField + "] = @Value", SQLConnection);
                    }
                    if (newvalue is string)
                    {
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " +
                                                    "@NewValue where [" + sField + "] = @Value", SQLConnection);
                    }
                    if (newvalue is DateTime)
                    {
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = '" +
                                                    Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") +
                                                    "' where [" + sField + "] = @Value", SQLConnection);
                    }
                    if (newvalue is Boolean)
                    {
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToBoolean(newvalue) +
                                                    "' where [" + sField + "] = @Value", SQLConnection);
                    }
                }

                // A DateTime key is compared as formatted text without a fraction, so it matches
                // only rows whose stored value falls exactly on that whole second.
                if (value is DateTime)
                {
                    if (newvalue is DateTime)
                    {
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = '" +
                                                    Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") +
                                                    "' where [" + sField + "] = '" +Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", SQLConnection);
                    }
                    if (newvalue is string)
                    {
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " +
                                                    "@NewValue where [" + sField + "] = '" +Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", SQLConnection);
                    }
                    if (newvalue is int)
                    {
                        // In this branch the int new value is written inside quotes, so the server
                        // converts it.
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToInt32(newvalue) +
                                                    "' where [" + sField + "] = '" +Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", SQLConnection);
                    }
                    if (newvalue is Boolean)
                    {
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToBoolean(newvalue) +
                                                    "' where [" + sField + "] = '" +Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", SQLConnection);
                    }
                }
                // Boolean keys are compared against a quoted True or False in every branch of this
                // group.
                if (value is Boolean)
                {
                    if (newvalue is DateTime)
                    {
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = '" +
                                                    Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") +
                                                    "' where [" + sField + "] = '" + Convert.ToBoolean(value) + "'", SQLConnection);
                    }
                    if (newvalue is string)
                    {
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " +
                                                    "@NewValue where [" + sField + "] = '" + Convert.ToBoolean(value) + "'", SQLConnection);
                    }
                    if (newvalue is int)
                    {
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToInt32(newvalue) +
                                                    " where [" + sField + "] = '" + Convert.ToBoolean(value) + "'", SQLConnection);
                    }
                    if (newvalue is Boolean)
                    {
                        sqlCommand = new SqlCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToBoolean(newvalue) +
                                                    "' where [" + sField + "] = '" + Convert.ToBoolean(value) + "'", SQLConnection);
                    }
                }

                // Parameters are added only after the branches have run, because each branch
                // replaces sqlCommand with a new object. A parameter added earlier would be lost
                // with the discarded command.
                if (newvalue is string) sqlCommand.Parameters.AddWithValue("@NewValue", Convert.ToString(newvalue));
                if (value is string) sqlCommand.Parameters.AddWithValue("@Value", Convert.ToString(value));

                try
                {
                    // GetTimeout supplies this command's timeout, which ADO.NET reads in seconds.
                    sqlCommand.CommandTimeout = GetTimeout();
                    // ExecuteNonQuery returns the number of rows the UPDATE changed, which decides
                    // the result below.
                    int iRecordsAffected = sqlCommand.ExecuteNonQuery();
                    logger.Debug("RecordUpdate End");
                    if (iRecordsAffected >= 1)
                    {
                        return true;
                    }
                    else
                    {
                        // Zero rows, meaning no row matched the key, counts as a failure. A new
                        // empty Exception is created only so LogError has an exception object, and
                        // bShowError is passed through to LogError.
                        Exception recordUpdateException = new Exception();
                        LogError("RecordUpdate - update  did not return at least 1 record affected", recordUpdateException, "", "Error", bShowError);
                        logger.Debug("RecordUpdate End Error");
                        return false;
                    }
                }
                catch (Exception recordUpdateException)
                {
                    // The logged text shows placeholders, not the string values bound to them.
                    LogError("RecordUpdate Error - command = " + sqlCommand.CommandText, recordUpdateException, "", "Error", bShowError);
                    logger.Debug("RecordUpdate End Error");
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs the same sixteen-branch update as the SqlConnection overload, through
        /// VistaDBCommand on a VistaDB connection. Type errors are shown with MessageBox instead of
        /// ShowUserError, and the connection is not opened here either.
        /// </summary>
        public static bool RecordUpdate(ref VistaDBConnection VDBConnection, string sTable, string sField, object value, string UpdateField, object newvalue, bool bShowError = false)
        {
            logger.Debug("RecordUpdate Begin");
            VistaDBCommand cmd = new VistaDBCommand();

            // A null value fails all four tests and is rejected here.
            if (!(value is int) && !(value is string) && !(value is DateTime) && !(value is Boolean))
            {
                MessageBox.Show("RecordUpdate -  object type is not Boolean, int, string or DateTime");
                return false;
            }
            else if (!(newvalue is int) && !(newvalue is string) && !(newvalue is DateTime) && !(newvalue is Boolean))
            {
                MessageBox.Show("RecordUpdate -  new value object type is not Boolean,int, string or DateTime");
                return false;
            }
            else
            {
                if (value is int)
                {
                    if (newvalue is int)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToInt32(newvalue) +
                                                    " where [" + sField + "] = " + Convert.ToInt32(value), VDBConnection);
                    }
                    if (newvalue is string)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " +
                                                    "@NewValue where [" + sField + "] = " + Convert.ToInt32(value), VDBConnection);
                    }
                    if (newvalue is DateTime)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField +
                                                    "] = '" +
                                                    Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") + "' where [" + sField + "] = " + Convert.ToInt32(value), VDBConnection);
                    }
                    // Boolean new values in this overload are written as bare True or False,
                    // without the quotes the SqlConnection overload adds around them.
                    if (newvalue is Boolean)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToBoolean(newvalue) +
                                                    " where [" + sField + "] = " + Convert.ToInt32(value), VDBConnection);
                    }
                }
                if (value is string)
                {
                    if (newvalue is int)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToInt32(newvalue) +
                                                    " where [" + sField + "] = @Value", VDBConnection);
                    }
                    if (newvalue is string)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " +
                                                    "@NewValue where [" + sField + "] = @Value", VDBConnection);
                    }
                    if (newvalue is DateTime)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = '" +
                                                    Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") +
                                                    "' where [" + sField + "] = @Value", VDBConnection);
                    }
                    if (newvalue is Boolean)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToBoolean(newvalue) +
                                                    " where [" + sField + "] = @Value", VDBConnection);
                    }
                }

                if (value is DateTime)
                {
                    if (newvalue is DateTime)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = '" +
                                                    Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") +
                                                    "' where [" + sField + "] = '" + Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", VDBConnection);
                    }
                    if (newvalue is string)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " +
                                                    "@NewValue where [" + sField + "] = '" + Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", VDBConnection);
                    }
                    if (newvalue is int)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = '" + Convert.ToInt32(newvalue) +
                                                    "' where [" + sField + "] = '" + Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", VDBConnection);
                    }
                    if (newvalue is Boolean)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToBoolean(newvalue) +
                                                    " where [" + sField + "] = '" + Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss") + "'", VDBConnection);
                    }
                }
                if (value is Boolean)
                {
                    if (newvalue is DateTime)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = '" +
                                                    Convert.ToDateTime(newvalue).ToString("yyyy-MM-dd HH:mm:ss") +
                                                    "' where [" + sField + "] = '" + Convert.ToBoolean(value) + "'", VDBConnection);
                    }
                    if (newvalue is string)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " +
                                                    "@NewValue where [" + sField + "] = '" + Convert.ToBoolean(value) + "'", VDBConnection);
                    }
                    if (newvalue is int)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToInt32(newvalue) +
                                                    " where [" + sField + "] = " + Convert.ToBoolean(value), VDBConnection);
                    }
                    if (newvalue is Boolean)
                    {
                        cmd = new VistaDBCommand(
                            "Update [" + sTable + "] Set [" + UpdateField + "] = " + Convert.ToBoolean(newvalue) +
                                                    " where [" + sField + "] = '" + Convert.ToBoolean(value) + "'", VDBConnection);
                    }
                }

                // As in the SqlConnection overload, the parameters go onto the final command
                // object only after the branch has created it.
                if (newvalue is string) cmd.Parameters.AddWithValue("@NewValue", Convert.ToString(newvalue));
                if (value is string) cmd.Parameters.AddWithValue("@Value", Convert.ToString(value));

                try
                {
                    cmd.CommandTimeout = GetTimeout();
                    int iRecordsAffected = cmd.ExecuteNonQuery();
                    logger.Debug("RecordUpdate End");
                    if (iRecordsAffected >= 1)
                    {
                        return true;
                    }
                    else
                    {
                        // This zero-rows path returns false without writing the End Error debug
                        // line that the catch below writes.
                        Exception recordUpdateException = new Exception();
                        LogError("RecordUpdate - update  did not return at least 1 record affected", recordUpdateException, "", "Error", bShowError);
                        return false;
                    }
                }
                catch (Exception recordUpdateException)
                {
                    LogError("RecordUpdate Error - command = " + cmd.CommandText, recordUpdateException, "", "Error", bShowError);
                    logger.Debug("RecordUpdate End Error");
                    return false;
                }
            }
        }

        /// <summary>
        /// Adds IncrementValue to IncrementField in the rows where WhereField equals WhereValue,
        /// opening the VistaDB connection first if it is closed. The addition happens in the
        /// database in one statement: a stored 4 with IncrementValue 1 becomes 5, and a negative
        /// IncrementValue lowers the value. It returns true whenever no exception is thrown, even
        /// if no row matched.
        /// </summary>
        public static bool RecordIncrement(ref VistaDBConnection sqlConnection, string sTable, string IncrementField, string WhereField, string WhereValue, int IncrementValue)
        {

            logger.Debug("RecordIncrement Begin");	
            if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();

            int iRecordsAffected = 0;
            VistaDBCommand sqlCommand = new VistaDBCommand();
            // Names are joined without brackets, unlike in RecordUpdate. Both values travel as
            // parameters, and WhereValue is always bound as a string.
            sqlCommand.CommandText = "Update " + sTable + " Set " + IncrementField + " = " + IncrementField + " + @IncrementValue Where " + WhereField + " = @WhereValue";
            sqlCommand.Parameters.AddWithValue("@IncrementValue", IncrementValue);
            sqlCommand.Parameters.AddWithValue("@WhereValue", WhereValue);
            sqlCommand.Connection = sqlConnection;
            
            try
            {
                // ExecuteScalar runs the UPDATE; the converted result does not affect the return
                // value.
                iRecordsAffected = Convert.ToInt32(sqlCommand.ExecuteScalar());
					
                logger.Debug("RecordIncrement End");
                return true;
            }
            catch (Exception recordIncrementException)
            {
                LogError("RecordIncrement Error vdb", recordIncrementException, "Command text = " + sqlCommand.CommandText, "Error");
                logger.Debug("RecordIncrement End Error");
                return false;
            }
        }

        /// <summary>
        /// The SqlConnection twin of the VistaDB RecordIncrement above, with the same statement,
        /// parameters and return rule; only the log text differs.
        /// </summary>
        public static bool RecordIncrement(ref SqlConnection sqlConnection, string sTable, string IncrementField, string WhereField, string WhereValue, int IncrementValue)
        {

            logger.Debug("RecordIncrement Begin");
            if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();

            int iRecordsAffected = 0;
            SqlCommand sqlCommand = new SqlCommand();
            // The database adds the value, so the new value does not depend on a copy the caller
            // read earlier.
            sqlCommand.CommandText = "Update " + sTable + " Set " + IncrementField + " = " + IncrementField + " + @IncrementValue Where " + WhereField + " = @WhereValue";
            sqlCommand.Parameters.AddWithValue("@IncrementValue", IncrementValue);
            sqlCommand.Parameters.AddWithValue("@WhereValue", WhereValue);
            sqlCommand.Connection = sqlConnection;

            try
            {
                iRecordsAffected = Convert.ToInt32(sqlCommand.ExecuteScalar());
                
                logger.Debug("RecordIncrement End");
                return true;
            }
            catch (Exception recordIncrementException)
            {
                LogError("RecordIncrement Error sql", recordIncrementException, "Command text = " + sqlCommand.CommandText, "Error");
                logger.Debug("RecordIncrement End Error");
                return false;
            }
        }

        /// <summary>
        /// Returns OutputField from the row whose LookupField equals LookupValue, as a string, or
        /// null when the lookup fails. If several rows match, ExecuteScalar gives the first column
        /// of the first row returned, and no ORDER BY fixes which row that is.
        /// </summary>
        public static string LookupString(ref VistaDBConnection sqlConnection, string Table, string LookupField, string LookupValue, string OutputField)
        {
            string cmdtext = "";
            string sLookupString = "";
            logger.Debug("LookupString Begin");
            try
            {
                // The connection is opened on demand and stays open after the lookup.
                if (sqlConnection.State == ConnectionState.Closed)
                {
                    sqlConnection.Open();
                }
                VistaDBCommand cmd = new VistaDBCommand();

                cmd.Connection = sqlConnection;
                cmd.CommandType = CommandType.Text;
                // Only the lookup value is a parameter; the output field, table and lookup field
                // names are joined into the text as given.
                cmdtext = "select " + OutputField + " from " + Table + " where " + LookupField + " = @LookupValue";
                cmd.CommandText = cmdtext;
                cmd.Parameters.AddWithValue("@LookupValue", LookupValue);

                // A DBNull column value becomes an empty string through ToString. If ExecuteScalar
                // returns null because no row matched, ToString throws, and the catch turns that
                // into a null result.
                sLookupString = cmd.ExecuteScalar().ToString();
                logger.Debug("LookupString End");

                return sLookupString;
            }
            catch (Exception lookupStringException)
            {
                // The log records the data source, the command text and the lookup value. The last
                // LogError argument is always true here, where RecordUpdate passes bShowError.
                LogError("LookupString Error ", lookupStringException, "Conn = " + sqlConnection.DataSource + " Command = " + cmdtext + "Lookup Value = " + LookupValue, "Error", true);
                logger.Debug("LookupString End Error");
                // Null is the only failure signal; an empty string can come from an empty or
                // DBNull column.
                return null;
            }
        }
    }
}
