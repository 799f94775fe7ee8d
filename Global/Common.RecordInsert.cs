/*
 * Writes and removes table rows in either a VistaDB or a SQL Server database. The provider is
 * chosen from the connection string through IsVistaConnection, or from the type of connection
 * passed in. The working methods build one Delete or Insert statement as text from a table name,
 * column names and int, string or DateTime values, run it, and report success as a bool. A value
 * of the wrong type goes to ShowUserError and a failed command goes to LogError. RecordDelete
 * opens and disposes its own connection on each call, while the string overloads of RecordInsert
 * and RecordInsert3 pass the shared NetworkConnectionVDB or NetworkConnection to their ref
 * overloads, which leave it open. RecordInsert can pick the ID column's value itself, using
 * MaxIDFromTable or a running KeywordIDMax counter, whereas RecordInsert3 leaves IDs to the
 * database and writes up to three columns.
 */
using log4net;
using System;
using System.Timers;
using System.Diagnostics;
using System.IO.Compression;
using System.Data;
using System.Data.SqlClient;
using System.Management;
using System.Security.Permissions;
using System.Diagnostics.Eventing.Reader;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Web.Hosting;
using VistaDB.Provider;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing.Imaging;
using IFilterTextReader;
using System.Data.Common;
using System.Security.Policy;
using System.Runtime.CompilerServices;
using System.Net.Mail;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Security.AccessControl;
using System.Security;

namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Deletes rows from sTable where sField matches value, or every row when sField is empty.
        /// It opens a new connection from sConnection for this one call and disposes it before
        /// returning. Returns true when the command runs, and false after a type error or a logged
        /// command failure.
        /// </summary>
        public static bool RecordDelete(string sConnection, string sTable, string sField = "",
                                         Object value = null, bool bNot = false)
        {

            // bnot if true will use <> instead of = in where values
            string sValue, sMode = " = ";
            // Connection and command variables exist for both providers; only the pair for the
            // detected provider is used.
            VistaDBConnection VDBConnection;
            VistaDBCommand cmd;
            int rows_affected;
            SqlConnection Connection;
            SqlCommand cmd1;

            // make sure that value is not {}
            if (!((value is int) || (value is string) || (value is DateTime)) && sField != "")
            {
                // The type check only applies when sField is set, because only then is a where
                // clause built. A null value with a field named fails here, since null is none of
                // the three types.
                sValue = "RecordDelete - object type is not int, string or DateTime";
                ShowUserError(sValue);
                return false;
            }
            else
            {
                // sValue is reused as scratch text: it carries the error message above and is
                // cleared on this path.
                sValue = "";
                if (bNot)
                {
                    sMode = " <> ";
                }

                // IsVistaConnection decides from the connection string alone which provider's
                // classes run; both branches take the same steps.
                if (IsVistaConnection(sConnection))
                {
                    VDBConnection = new VistaDBConnection(sConnection);
                    // A newly created connection is Closed, so Open runs here. It sits outside the
                    // try, so a failure to connect propagates to the caller instead of returning
                    // false.
                    if (VDBConnection.State == System.Data.ConnectionState.Closed) VDBConnection.Open();
                    // This placeholder is replaced below; with sField set, the type check above
                    // guarantees that either the int branch or the string/DateTime branch assigns
                    // the real command.
                    cmd = new VistaDBCommand();
                    if (sField == "")
                    {
                        // No where clause, so every row of sTable is removed.
                        cmd = new VistaDBCommand("Delete from " + sTable, VDBConnection);
                    }
                    else
                    {
                        if (value is int)
                        {
                            // An int goes into the text as its digits, e.g. sTable "Items", sField
                            // "ID", value 7 and bNot false give "Delete from Items where ID = 7".
                            cmd = new VistaDBCommand("Delete from " + sTable + " where " + sField + sMode + Convert.ToInt32(value), VDBConnection);
                        }

                        if (value is string || value is DateTime)
                        {
                            // Strings and dates are bound as the @Value parameter, so the provider
                            // handles quoting and date format instead of the command text.
                            cmd = new VistaDBCommand("Delete from " + sTable + " where " + sField + sMode + "@Value", VDBConnection);
                            cmd.Parameters.AddWithValue("@Value", value);
                        }
                    }

                    try
                    {
                        // ExecuteNonQuery returns the number of rows deleted.
                        rows_affected = cmd.ExecuteNonQuery();
                        // Disposing on both the success and the error path leaves no connection
                        // open from this method.
                        VDBConnection.Dispose();
                        // Zero matching rows still counts as success; only a negative count
                        // returns false.
                        if (rows_affected >= 0) 
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The command text is logged so the generated where clause can be
                        // inspected; the exception is not rethrown.
                        LogError("RecordDelete Error", ex, "Command text = " + cmd.CommandText, "Error");
                        VDBConnection.Dispose();
                        VDBConnection = null;
                        return false;
                    }
                }
                else
                {
                    // SQL Server path: the same steps as the VistaDB branch, using the SqlClient
                    // classes.
                    Connection = new SqlConnection(sConnection);
                    if (Connection.State == System.Data.ConnectionState.Closed) Connection.Open();
                    cmd1 = new SqlCommand();
                    // An empty sField again means an unconditional delete of the whole table.
                    if (sField == "")
                    {
                        cmd1 = new SqlCommand("Delete from " + sTable, Connection);
                    }
                    else
                    {
                        if (value is int)
                        {
                            // As in the VistaDB branch, an int is concatenated and the comparison
                            // uses sMode, so bNot gives e.g. "where ID <> 7".
                            cmd1 = new SqlCommand("Delete from " + sTable + " where " + sField + sMode + Convert.ToInt32(value), Connection);
                        }

                        if (value is string || value is DateTime)
                        {
                            // Strings and dates are parameterised here as well.
                            cmd1 = new SqlCommand("Delete from " + sTable + " where " + sField + sMode + "@Value", Connection);
                            cmd1.Parameters.AddWithValue("@Value", value);
                        }
                    }

                    try
                    {
                        // A count of 0 (nothing matched) still returns true below.
                        rows_affected = cmd1.ExecuteNonQuery();
                        Connection.Dispose();
                        Connection = null;
                        if (rows_affected >= 0)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged with the command text and reported as false; the
                        // connection is still disposed.
                        LogError("RecordDelete Error", ex, "Command text = " + cmd1.CommandText, "Error");
                        Connection.Dispose();
                        Connection = null;
                        return false;
                    }
                }
            }
        }



        /// <summary>
        /// Inserts one value into sField of sTable over the given VistaDB connection. It opens the
        /// connection first if it is closed and leaves it open afterwards. When AutoIncField is
        /// named, this method chooses the new ID itself rather than the database; CounterField, if
        /// named, is set to 1, but only for string and DateTime values.
        /// </summary>
        public static bool RecordInsert(ref VistaDBConnection sqlConnection, string sTable, string sField, object value, string AutoIncField = "", string CounterField = "")
        {


            // returns true if success, else returns false

            VistaDBCommand cmd = new VistaDBCommand();
            // Holds the ID chosen for AutoIncField in the text branch, and later the ExecuteScalar
            // result, which is not used after being stored.
            int iIDInserted;
            string sMess;
            // Begin and end are traced at debug level; the type-check failure returns without an
            // end entry.
            logger.Debug("RecordInsert Begin");

            // make sure connection is opened
            if (sqlConnection.State == System.Data.ConnectionState.Closed) sqlConnection.Open();

            // make sure that value is not {}
            if (!(value is int  || value is string || value is DateTime))
            {
                // A null value also lands here, and nothing is written to the database.
                sMess = "RecordInsert - inserted object type is not int, string or DateTime";
                ShowUserError(sMess);
                return false;
            }
            else
            {
                if (value is int)
                {
                    // Without AutoIncField, any ID column is left for the database to fill, and
                    // the int is concatenated into the text.
                    if (AutoIncField == "")
                    {
                        cmd.CommandText = "Insert Into " + sTable + "(" + sField + ") Values (" + Convert.ToInt32(value) + ")";
                    }
                    else
                    {
                        // The new ID is the value MaxIDFromTable returns plus one, e.g. 41 gives
                        // 42. It is queried on every int insert, unlike the KeywordList counter
                        // below, and CounterField is not written on this path.
                        int id = MaxIDFromTable(ref sqlConnection, sTable, AutoIncField) + 1;
                        cmd.CommandText = "Insert Into " + sTable + " (" + sField + "," + AutoIncField + ") Values (" + Convert.ToInt32(value) + "," + id + ")";
                    }
                }

                // Strings and DateTimes share this branch; both go in through the @Value parameter
                // added below, so no quoting is done by hand.
                if (value is string || value is DateTime)
                { // might as well handle quotes
                    if (AutoIncField == "")
                    {
                        // Only the one column is named, leaving the ID to the database.
                        cmd.CommandText = "Insert Into  " + sTable + "(" + sField + ") Values (@Value)";
                    }
                    else
                    {
                        // Set in each case of the switch below; the initial 0 is not used.
                        iIDInserted = 0;
                        switch (sTable)
                        {
                            // For KeywordList the next ID comes from the shared static
                            // KeywordIDMax. It is read from the table only while it is 0, and once
                            // it is non-zero it is not re-read here. E.g. a table maximum of 10
                            // gives IDs 11, 12 and 13 over three calls, with only the first call
                            // querying.
                            case "KeywordList":
                                if (KeywordIDMax == 0) KeywordIDMax = MaxIDFromTable(ref sqlConnection, sTable, AutoIncField);
                                // The counter is advanced before the insert runs, so a failed
                                // insert still moves it on.
                                KeywordIDMax++;
                                iIDInserted  = KeywordIDMax;

                                break;
                            default:
                                // Any other table is queried on each call, and the result plus one
                                // becomes the ID.
                                iIDInserted = MaxIDFromTable(ref sqlConnection, sTable, AutoIncField) + 1;

                                break;
                        }

                    
                        // With no CounterField, the statement names two columns: the value and the
                        // chosen ID.
                        if (CounterField == "")
                        {
                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," +
                                                                  AutoIncField + ") Values (@Value," + iIDInserted + ")";
                        }
                        else
                        {
                            // CounterField always gets the literal 1 on insert.
                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," +
                                                                  AutoIncField + "," + CounterField + ") Values (@Value," + iIDInserted + ",1)";
                        }
                    }
                }

                    // The command text is complete by this point, whichever branch built it; the
                    // parameter and connection are attached afterwards.
                    cmd.CommandType = System.Data.CommandType.Text;
                    // Strings and dates go in as a parameter, so a date is not written in the
                    // culture's text format.
                    if (value is string || value is DateTime) cmd.Parameters.AddWithValue("@Value", value);
                    //VistaDB requires connection cmd
                    cmd.Connection = sqlConnection;
                // Only running the command is inside the try; opening the connection and any
                // MaxIDFromTable call happen earlier, so their exceptions are not caught here.
                try
                {
                    // Success is decided only by no exception being thrown. The scalar is
                    // converted and stored, but this method returns only a bool.
                    iIDInserted = Convert.ToInt32(cmd.ExecuteScalar());
                    logger.Debug("RecordInsert End");

                    return true;
                }
                catch (Exception ex)
                {
                    // The logged command text shows the chosen ID but not the @Value content,
                    // which is a parameter.
                    LogError("RecordInsert Error", ex, "Command = " + cmd.CommandText, "Error");
                    logger.Debug("RecordInsert End Error");
                    return false;
                }


            }
        }

        /// <summary>
        /// Runs RecordInsert3 over a shared connection: NetworkConnectionVDB when IsVistaConnection
        /// accepts the string, else NetworkConnection. ConnectionString is used only for that
        /// choice, so the row goes to whatever database the shared connection holds.
        /// </summary>
        public static bool RecordInsert3(string ConnectionString, string sTable, string sField, object value,
                                   string sField1 = "", object value1 = null, string sField2 = "", object value2 = null)
        {
            if (IsVistaConnection(ConnectionString))
                return RecordInsert3(ref NetworkConnectionVDB, sTable, sField, value, sField1, value1, sField2, value2);
            else
                return RecordInsert3(ref NetworkConnection, sTable, sField, value, sField1, value1, sField2, value2);
        }

        /// <summary>
        /// Inserts one row with up to three columns over a VistaDB connection, leaving any ID to
        /// the database. value is required; value1 and value2 may be null, and a null drops its
        /// column from the statement. Unlike RecordInsert, this overload does not open the
        /// connection, so it must be open before the call.
        /// </summary>
        public static bool RecordInsert3(ref VistaDBConnection sqlConnection, string sTable, string sField, object value,
                                   string sField1 = "", object value1 = null, string sField2 = "", object value2 = null)
        {
            // works for SQl server or Vistadb
            // allow null values, they are ignored
            // like proper SQL


            // returns true if success, else returns false
            // good for new records when the ID fields are set in the database

            VistaDBCommand cmd = new VistaDBCommand();
            // Receives the ExecuteScalar result, which is neither returned nor used.
            int iPrimaryKey;
            string sMess;


            // make sure that value is not {}
            if (!(value is int || value is string || value is DateTime))
            {
                sMess = "RecordInsert - inserted object type is not int, string or DateTime";
                ShowUserError(sMess);
                return false;
            }
            else
            {
                // value1 accepts null as well as the three types; any other type is shown to the
                // user and nothing is inserted.
                if (!(value1 is int || value1 is string || value1 is DateTime || value1 == null))
                {
                    sMess = "RecordInsert - inserted value1 object type is not int, string or DateTime or null";
                    ShowUserError(sMess);
                    return false;
                }
                else
                {
                    // The same check for value2, made only after value1 has passed.
                    if (!(value2 is int || value2 is string || value2 is DateTime || value2 == null))
                    {
                        sMess = "RecordInsert - inserted value2 object type is not int, string or DateTime or null";
                        ShowUserError(sMess);
                        return false;
                    }
                    else
                    {
                        // now handle all possibilities


                        try
                        {
                            iPrimaryKey = 0;
                            // Dates are written as "yyyy-MM-dd HH:mm:ss", as RecordUpdate writes them,
                            // not in the current culture's format.
                            if (value is DateTime) value = Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss");
                            // After conversion a DateTime is a string, so it takes the quoted text
                            // path below like any other string.
                            if (value1 is DateTime) value1 = Convert.ToDateTime(value1).ToString("yyyy-MM-dd HH:mm:ss");
                            if (value2 is DateTime) value2 = Convert.ToDateTime(value2).ToString("yyyy-MM-dd HH:mm:ss");

                            // The statement is chosen first by value's kind (int or text), then by
                            // which of value1 and value2 are null, then by each one's kind. Ints
                            // go in bare; everything else goes in single quotes with each '
                            // doubled, e.g. it's becomes 'it''s'.
                            if (value is int)
                            {  // value has to be int
                                // Only value1 is tested for null first, so a set value2 is ignored
                                // when value1 is null, e.g. value1 null and value2 5 writes sField
                                // alone.
                                if (value1 == null)
                                {
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + ") Values (" + Convert.ToInt32(value) + ")";
                                }
                                else if (value2 == null)
                                {
                                    // value2 is null here, so only sField and sField1 are written.
                                    if (value1 is int)
                                    {
                                        cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values (" + Convert.ToInt32(value) + "," + Convert.ToInt32(value1) + ")";
                                    }
                                    else
                                    {

                                        // A text value1 is written between single quotes; doubling
                                        // each quote keeps it inside the literal.
                                        cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values (" + Convert.ToInt32(value) + ",'" + value1.ToString().Replace("'", "''") + "')";
                                    }
                                }
                                else
                                {
                                    // all three not null
                                    if (value1 is int)
                                    {
                                        if (value2 is int)
                                        {
                                            // All three ints, e.g. values 1, 2 and 3 give "Values
                                            // (1,2,3)".
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value) + "," + Convert.ToInt32(value1) + "," + Convert.ToInt32(value2) + ")";
                                        }
                                        else
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value) + "," + Convert.ToInt32(value1) + ",'" + value2.ToString().Replace("'", "''") + "')";
                                        }
                                    }
                                    else
                                    {
                                        if (value2 is int)
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value) + ",'" + value1.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value2) + ")";
                                        }
                                        else
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value) + ",'" + value1.ToString().Replace("'", "''") + "','" + value2.ToString().Replace("'", "''") + "')";
                                        }

                                    }
                                }

                            }
                            else
                            {  // value is a string
                                // Reached by strings and by DateTimes already turned into text
                                // above.
                                if (value1 == null)
                                {
                                    // value is quoted with its single quotes doubled, just as
                                    // value1 and value2 are.
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + ") Values ('" + value.ToString().Replace("'", "''") + "')";
                                }
                                else if (value2 == null)
                                {
                                    // The same null and kind choices as the int branch, with value
                                    // quoted.
                                    if (value1 is int)
                                    {
                                        cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values('" + value.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value1) + ")";
                                    }
                                    else
                                    {

                                        cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values ('" + value.ToString().Replace("'", "''") + "','" + value1.ToString().Replace("'", "''") + "')";
                                    }
                                }
                                else
                                {
                                    // all three not null
                                    if (value1 is int)
                                    {
                                        if (value2 is int)
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values('" + value.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value1) + "," + Convert.ToInt32(value2) + ")";
                                        }
                                        else
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values('" + value.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value1) + ",'" + value2.ToString().Replace("'", "''") + "')";
                                        }
                                    }
                                    else
                                    {
                                        if (value2 is int)
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values('" + value.ToString().Replace("'", "''") + "','" + value1.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value2) + ")";
                                        }
                                        else
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values ('" + value.ToString().Replace("'", "''") + "','" + value1.ToString().Replace("'", "''") + "','" + value2.ToString().Replace("'", "''") + "')";
                                        }
                                    }
                                }
                            }
                            // One statement has been built for every combination above, so
                            // CommandText is always set here.
                            cmd.CommandType = System.Data.CommandType.Text;
                            //'VistaDB requires connection cmd
                            cmd.Connection = sqlConnection;
                            // No exception means success; the converted scalar is discarded.
                            iPrimaryKey = Convert.ToInt32(cmd.ExecuteScalar());
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // The logged command text holds the literal values, since nothing is
                            // passed as a parameter.
                            LogError("RecordInsert3 Error", ex, "Command = " + cmd.CommandText, "Error");
                            return false;
                        }
                    }
                }
            }
        }




        /// <summary>
        /// SQL Server counterpart of the VistaDB overload above; it builds identical text for the
        /// same inputs and likewise expects the connection to be open already.
        /// </summary>
        public static bool RecordInsert3(ref SqlConnection sqlConnection, string sTable, string sField, object value,
                                   string sField1 = "", object value1 = null, string sField2 = "", object value2 = null)
        {
            // works for SQl server or Vistadb
            // allow null values, they are ignored
            // like proper SQL


            // returns true if success, else returns false
            // good for new records when the ID fields are set in the database

            SqlCommand cmd = new SqlCommand();
            int iPrimaryKey;
            string sMess;


            // make sure that value is not {}
            if (!(value is int || value is string || value is DateTime))
            {
                sMess = "RecordInsert - inserted object type is not int, string or DateTime";
                ShowUserError(sMess);
                return false;
            }
            else
            {
                // As in the VistaDB overload, value1 may be null, but only int, string or DateTime
                // otherwise.
                if (!(value1 is int || value1 is string || value1 is DateTime || value1 == null))
                {
                    sMess = "RecordInsert - inserted value1 object type is not int, string or DateTime or null";
                    ShowUserError(sMess);
                    return false;
                }
                else
                {
                    if (!(value2 is int || value2 is string || value2 is DateTime || value2 == null))
                    {
                        sMess = "RecordInsert - inserted value2 object type is not int, string or DateTime or null";
                        ShowUserError(sMess);
                        return false;
                    }
                    else
                    {
                        // now handle all possibilities


                        try
                        {
                            iPrimaryKey = 0;
                            // Dates are written as "yyyy-MM-dd HH:mm:ss", as RecordUpdate writes them,
                            // not in the current culture's format.
                            if (value is DateTime) value = Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss");
                            // After these conversions, dates take the quoted text path.
                            if (value1 is DateTime) value1 = Convert.ToDateTime(value1).ToString("yyyy-MM-dd HH:mm:ss");
                            if (value2 is DateTime) value2 = Convert.ToDateTime(value2).ToString("yyyy-MM-dd HH:mm:ss");

                            // Ints are concatenated bare; text, including converted dates, is
                            // quoted with ' doubled.
                            if (value is int)
                            {  // value has to be int
                                // A null value1 means one column, and value2 is ignored even if
                                // set.
                                if (value1 == null)
                                {
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + ") Values (" + Convert.ToInt32(value) + ")";
                                }
                                else if (value2 == null)
                                {
                                    if (value1 is int)
                                    {
                                        cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values (" + Convert.ToInt32(value) + "," + Convert.ToInt32(value1) + ")";
                                    }
                                    else
                                    {

                                        cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values (" + Convert.ToInt32(value) + ",'" + value1.ToString().Replace("'", "''") + "')";
                                    }
                                }
                                else
                                {
                                    // all three not null
                                    if (value1 is int)
                                    {
                                        if (value2 is int)
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value) + "," + Convert.ToInt32(value1) + "," + Convert.ToInt32(value2) + ")";
                                        }
                                        else
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value) + "," + Convert.ToInt32(value1) + ",'" + value2.ToString().Replace("'", "''") + "')";
                                        }
                                    }
                                    else
                                    {
                                        if (value2 is int)
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value) + ",'" + value1.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value2) + ")";
                                        }
                                        else
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values (" + Convert.ToInt32(value) + ",'" + value1.ToString().Replace("'", "''") + "','" + value2.ToString().Replace("'", "''") + "')";
                                        }

                                    }
                                }

                            }
                            else
                            {  // value is a string
                                // Text path for value, including DateTimes converted above.
                                if (value1 == null)
                                {
                                    cmd.CommandText = "Insert Into " + sTable + "(" + sField + ") Values ('" + value.ToString().Replace("'", "''") + "')";
                                }
                                else if (value2 == null)
                                {
                                    if (value1 is int)
                                    {
                                        cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values('" + value.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value1) + ")";
                                    }
                                    else
                                    {

                                        cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + ") Values ('" + value.ToString().Replace("'", "''") + "','" + value1.ToString().Replace("'", "''") + "')";
                                    }
                                }
                                else
                                {
                                    // all three not null
                                    if (value1 is int)
                                    {
                                        if (value2 is int)
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values('" + value.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value1) + "," + Convert.ToInt32(value2) + ")";
                                        }
                                        else
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values('" + value.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value1) + ",'" + value2.ToString().Replace("'", "''") + "')";
                                        }
                                    }
                                    else
                                    {
                                        if (value2 is int)
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values('" + value.ToString().Replace("'", "''") + "','" + value1.ToString().Replace("'", "''") + "'," + Convert.ToInt32(value2) + ")";
                                        }
                                        else
                                        {
                                            cmd.CommandText = "Insert Into " + sTable + "(" + sField + "," + sField1 + "," + sField2 + ") Values ('" + value.ToString().Replace("'", "''") + "','" + value1.ToString().Replace("'", "''") + "','" + value2.ToString().Replace("'", "''") + "')";
                                        }
                                    }
                                }
                            }
                            cmd.CommandType = System.Data.CommandType.Text;
                            // The caller's connection is used as passed; it is neither opened nor
                            // closed here.
                            cmd.Connection = sqlConnection;
                            // Only the absence of an exception decides the bool returned; the
                            // scalar is not used.
                            iPrimaryKey = Convert.ToInt32(cmd.ExecuteScalar());
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // The command text with its literal values is logged and the failure
                            // is reported as false.
                            LogError("RecordInsert3 Error", ex, "Command = " + cmd.CommandText, "Error");
                            return false;
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Runs RecordInsert over the shared NetworkConnectionVDB or NetworkConnection, chosen by
        /// IsVistaConnection. The string only selects the provider; the ref overload opens the
        /// shared connection if it is closed and leaves it open.
        /// </summary>
        public static bool RecordInsert(string ConnectionString, string sTable, string sField, object value, string AutoIncField = "", string CounterField = "")
        {
            if (IsVistaConnection(ConnectionString))
                return RecordInsert(ref NetworkConnectionVDB, sTable, sField, value, AutoIncField, CounterField);
            else
                return RecordInsert(ref NetworkConnection, sTable, sField, value, AutoIncField, CounterField);
        }

    }
}
