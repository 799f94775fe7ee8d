/*
 * Static helpers on the partial Common class: they load database tables into shared DataSets, turn
 * text into word-frequency vectors, build tag lists and search query strings, classify paths and
 * drives, and check the license. CreateDataset must run before GetDocVector and ApplyRegexes. It
 * fills the Stopwords and TextRegex tables they read, and it gives Stopwords the primary key that
 * Rows.Find needs. Text goes through FirstWords, which splits raw text into lower-case words, and
 * then GetDocVector, which filters and counts them. Many helpers read settings from the AppNameKey
 * registry key and report failures through LogError instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Timers;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Text;
using System.ComponentModel;
using System.Collections;
using File = System.IO.File;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Globalization;
using VistaDB.Provider;
using System.Management;

namespace Global
{
    public static partial class Common
    {
        /// <summary>
        /// Fills the tag ListView from the ConceptNames table. The registry TagMode value picks all
        /// tags, only System tags, or only non-System tags. Column 1 of each row is the tag's
        /// FileCount, shown as the item's subitem.
        /// </summary>
        public static void FillKeywords(ListView lvTags)
        {
            string sError = "";
            string sQuery = "";
            // Any TagMode value other than the three cases leaves sQuery empty, and that empty
            // query is still passed to GetFromDB.
            switch (AppNameKey.GetValue("TagMode").ToString())
            {
                case "All":
                    sQuery = "SELECT ConceptNamesDisplay, FileCount as ClassCount FROM  ConceptNames  ORDER BY ConceptNamesDisplay";
                    break;
                case "System":
                    sQuery = "SELECT ConceptNamesDisplay, FileCount as ClassCount FROM  ConceptNames  Where [User] = 'System' ORDER BY ConceptNamesDisplay";
                    break;
                case "User":
                    sQuery = "SELECT ConceptNamesDisplay, FileCount as ClassCount FROM  ConceptNames  Where [User] <> 'System' ORDER BY ConceptNamesDisplay";
                    break;
            }

            DataTable dtTags = GetFromDB(sEnvNetwork + dbLogin, sQuery, ref sError);
            // GetFromDB reports failure through sError, not an exception. On error the list is
            // left as it was, because it has not yet been cleared.
            if (sError != "")
            {
                LogError("FillKeywords", new Exception(), sError, "Error", true);
                return;
            }

            lvTags.Items.Clear();
            // The message only appears when the list is empty and CallingProgram matches the named
            // program and IsSetTags() holds. Any other caller gets the two fixed entries below
            // with no tag rows after them.
            if (dtTags.Rows.Count == 0 && CallingProgram == "SetTags" && IsSetTags())
            {
                MessageBox.Show(" No user tags defined. Add user tags from Manage Tags menu item, Apply Tags options on Results screen or  change Show Tags radio buttons on Tag tab of Configuration screen to 'All' or 'System' to hide  this message.", "No user tags defined");
                return;
            }

            // The two fixed entries always come first, ahead of the query rows, and their count
            // column is empty.
            ListViewItem item = lvTags.Items.Add("!TS!");
            item.SubItems.Add("");
            item = lvTags.Items.Add("!AT!");
            item.SubItems.Add("");
            foreach (DataRow row in dtTags.Rows)
            {
                item = lvTags.Items.Add(row[0].ToString());
                item.SubItems.Add(row[1].ToString());
            }
        }

        //MD5 calc
        public static string CalculateMD5Hash(string input)
        {
            // Hashes the ASCII bytes of the input. Characters above 127 are encoded as '?' by the
            // ASCII encoder, so strings that differ only in those characters hash the same.
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // Each of the 16 hash bytes becomes two upper-case hex digits, which gives a
                // 32-character result.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds a search string from the checked tags. Each tag becomes a Keywords term when the
        /// registry TagStore is "Metadata", and otherwise a file-name pattern that matches the tag
        /// inside square brackets. Returns an empty string when nothing is checked.
        /// </summary>
        public static string SetQuery(ListView lvTags, RadioButton radioAnd)
        {
            // The count is capped at 2 because only three cases matter: none, exactly one, and
            // more than one.
            int iChecked = Math.Min(lvTags.CheckedItems.Count, 2);
            if (iChecked == 0)
            {
                MessageBox.Show("No tags Checked to create query from.");
                return "";
            }

            bool bMetadata;
            if (iChecked == 1)
            {
                ListViewItem item = lvTags.CheckedItems[0];
                bMetadata = AppNameKey.GetValue("TagStore").ToString() == "Metadata";
                if (bMetadata) return "Keywords: \"" + item.SubItems[0].Text + "\"";
                return "name:~ \"*[*" + item.SubItems[0].Text + "*].*\"";
            }

            string sQuery = "";
            foreach (ListViewItem item in lvTags.CheckedItems)
            {
                // " OR  " has a second trailing space so it is five characters long, the same as "
                // AND ". The final Substring can then strip either join with the same length.
                string sJoin = " OR  ";
                if (radioAnd.Checked) sJoin = " AND ";
                bMetadata = AppNameKey.GetValue("TagStore").ToString() == "Metadata";
                if (bMetadata)
                    sQuery = sQuery + " Keywords: \"" + item.SubItems[0].Text + "\"" + sJoin;
                else
                    sQuery = sQuery + "name:~ \"*[*" + item.SubItems[0].Text + "*].*\"" + sJoin;
            }
            // Example: tags a and b with AND and the Metadata store build ` Keywords: "a" AND
            // Keywords: "b" AND `. Dropping the last five characters leaves ` Keywords: "a" AND
            // Keywords: "b"`.
            return sQuery.Substring(0, sQuery.Length - 5); //Remove last join
        }

        /// <summary>
        /// Converts any value into a string array. A string stays one element rather than being
        /// enumerated as characters, null gives an empty array, and any other IEnumerable gives one
        /// element per item.
        /// </summary>
        public static string[] ToStringArray(object arg)
        {
            IEnumerable items = arg is string ? null : arg as IEnumerable;
            if (items != null)
            {
                try
                {
                    // If an element fails in ToString, for example a null element, the whole
                    // result becomes a single empty string instead of a partial array.
                    return items.Cast<object>().Select(x => x.ToString()).ToArray();
                }
                catch
                {
                    return new string[] { "" };
                }
            }
            if (arg == null) return new string[0];
            return new string[] { arg.ToString() };
        }

        /// <summary>
        /// Returns the path without its last separator and what follows it. For example,
        /// "C:\a\b.txt" with '\\' gives "C:\a". The path is returned unchanged when the separator
        /// is missing or is only the first character.
        /// </summary>
        public static string GetLongFolderName(string sPath, char separator)
        {
            int iPos = sPath.LastIndexOf(separator);
            if (iPos > 0) sPath = sPath.Substring(0, iPos);
            return sPath;
        }

        /// <summary>
        /// True only when every character is 128 or above. An empty string returns true because the
        /// loop never finds an ASCII character.
        /// </summary>
        public static bool AllUnicode(string sIn)
        {
            foreach (char ch in sIn)
            {
                if (ch < 128) return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the compiled help file from a subfolder of the roaming ApplicationData folder.
        /// IsSetTags() decides which subfolder and file name are used.
        /// </summary>
        public static void ShowHelpTopic(Form f, string sTopic)
        {
            try
            {
                string sHelpFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (IsSetTags()) sHelpFile += "\\SetTags\\SetTags User Manual.chm";
                else sHelpFile += "\\CaptionPro\\Caption Pro User Manual.chm";

                if (!File.Exists(sHelpFile))
                {
                    MessageBox.Show("Help file " + sHelpFile + " not found");
                    return;
                }
                if (sTopic != "") Help.ShowHelp(f, "file://" + sHelpFile, HelpNavigator.Topic, sTopic);
                else Help.ShowHelp(f, "file://" + sHelpFile);
            }
            catch (Exception e)
            {
                LogError("ShowHelpTopic Error", e, "", "Error", true);
            }
        }

        /// <summary>
        /// True as soon as one character is 128 or above. An empty string returns false.
        /// </summary>
        public static bool AnyUnicode(string sIn)
        {
            foreach (char ch in sIn)
            {
                if (ch >= 128) return true;
            }
            return false;
        }

        /// <summary>
        /// Removes repeated tags from a comma-separated list and keeps the first occurrence of
        /// each. The match is case-sensitive and whitespace is not trimmed.
        /// </summary>
        public static string RemoveDupTags(string sTags)
        {
            string sTagsNew = "";
            string[] sTagsArray = sTags.Split(',');
            foreach (string sTag in sTagsArray)
            {
                // sTagsNew always ends with a comma, so prefixing it with a comma lets ",tag,"
                // match whole tags only. For example, "ab" is not taken as a copy of "a".
                if (CountStringOccurrences("," + sTagsNew, "," + sTag + ",") == 0) sTagsNew = sTagsNew + sTag + ",";
            }
            // Every kept tag adds a trailing comma, so removing one character gives the joined
            // list. An empty input keeps one empty tag, sTagsNew becomes ",", and the result is
            // "".
            return sTagsNew.Substring(0, sTagsNew.Length - 1); //Remove last comma
        }

        public static bool IsServerOS()
        {
            // Reads the Windows product name from the registry and treats any name containing
            // "Server" (case-sensitive) as a server edition.
            string sProductName = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\", "ProductName", "").ToString();
            if (sProductName.IndexOf("Server") == -1) return false;
            return true;
        }

        public static bool IsWebApp()
        {
            // Only the presence of the WebApp registry value matters; its content is not read.
            if (AppNameKey.GetValue("WebApp") == null) return false;
            return true;
        }

        /// <summary>
        /// Counts non-overlapping matches, because the search resumes after the end of each match.
        /// For example, "aaaa" with pattern "aa" gives 2, not 3.
        /// </summary>
        public static int CountStringOccurrences(string text, string pattern)
        {
            // Loop through all instances of the string 'text'.
            int count = 0;
            int i = 0;
            while ((i = text.IndexOf(pattern, i)) != -1)
            {
                i += pattern.Length;
                count++;
            }
            return count;
        }

        /// <summary>
        /// Builds a word-frequency map from text. It also returns the kept words joined by spaces
        /// in sProc, and the number of raw words read in WordListCount.
        /// </summary>
        public static Dictionary<string, int> GetDocVector(string s, ref string sProc, ref int WordListCount)
        {
            Dictionary<string, int> docVector = new Dictionary<string, int>();
            List<string> wordList = new List<string>();
            // ReadRatio from the registry scales how many raw words are read compared with
            // MaxWords. It defaults to 3 when the value is missing or fails conversion. For
            // example, MaxWords 100 reads up to 300 raw words, so enough survive filtering to
            // reach 100.
            double dReadRatio = 3;
            try
            {
                dReadRatio = Convert.ToDouble(AppNameKey.GetValue("ReadRatio") ?? dReadRatio);
            }
            catch
            {
            }
            FirstWords(s, Convert.ToInt32(MaxWords * dReadRatio), ref wordList);

            sProc = "";
            int iWords = 0;
            for (int i = 0; i < wordList.Count; i++)
            {
                string sWord = wordList[i];
                // Only words of 2 to 254 characters are considered. This also drops the empty
                // entries that FirstWords adds for repeated spaces.
                if (sWord.Length > 1 && sWord.Length < 255)
                {
                    // Stops once MaxWords words have been kept. The check comes before any
                    // filtering of the next word.
                    if (iWords == MaxWords) break;
                    if (IsNumeric(sWord)) continue;

                    Regex regexAlpha = new Regex("[A-Za-z]", RegexOptions.IgnoreCase);
                    if (!regexAlpha.Match(sWord).Success) continue;

                    // The cleaned word keeps only ASCII letters, spaces and hyphens. It must still
                    // be longer than two characters and absent from the Stopwords table. Rows.Find
                    // needs the primary key that CreateDataset sets on that table.
                    string sClean = Regex.Replace(sWord, "[^a-zA-Z -]", "");
                    if (sClean.Length > 2 && Stopwords.Tables["Stopwords"].Rows.Find(sClean) == null)
                    {
                        iWords++;
                        if (iWords > MaxWords) break;
                        sProc = sProc + sClean + " ";
                        if (!docVector.ContainsKey(sClean)) docVector.Add(sClean, 1);
                        else docVector[sClean] = docVector[sClean] + 1;
                    }
                }
            }

            // The entries are re-added from the highest count to the lowest. Ties keep no defined
            // order beyond what OrderByDescending gives.
            docVector = docVector.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
            WordListCount = wordList.Count;
            return docVector;
        }

        /// <summary>
        /// Counts words by splitting on single spaces, so consecutive spaces count the empty pieces
        /// between them. For example, "a  b" gives 3. Null or empty input gives 0.
        /// </summary>
        public static int GetWordCount(string sIn)
        {
            if (IsObjNullOrEmpty(sIn)) return 0;
            if (sIn.IndexOf(' ') == -1) //Must be one
            {
                return 1;
            } 
            else
            {
                string[] words = sIn.Split(' ');
                return words.Length;
            }
        }

        /// <summary>
        /// Applies every enabled user regex from the TextRegex table in table order, then
        /// normalises the text. A row is skipped when its Use value is empty, false or non-boolean,
        /// or when its Find value is empty.
        /// </summary>
        public static string ApplyRegexes(string s)
        {
            string sReplace;
            foreach (DataRow row in TextRegex.Tables["TextRegex"].Rows)
            {
                if (row["Use"].ToString() != "")
                {
                    if (Convert.ToBoolean(row["Use"]) && !IsObjNullOrEmpty(row["Find"]))
                    {
                        try
                        {
                            sReplace = row["Replace"].ToString();
                            // In the replacement text a literal \s stands for a space, so the
                            // table can store replacements that begin or end with a space.
                            sReplace = sReplace.Replace("\\s", " ");
                            // Matching ignores case. An invalid pattern is logged and skipped, and
                            // the remaining rows still run on the text as changed so far.
                            s = Regex.Replace(s, row["Find"].ToString(), sReplace, RegexOptions.IgnoreCase);
                        }
                        catch (Exception e)
                        {
                            LogError("Apply Regexes error", e, "", "Error", true);
                        }
                    }
                }
            }

            //Default: replace CR/LF with space and non printable with space
            s = Regex.Replace(s, @"\t|\r|\n", " ");
            s = Regex.Replace(s, "'|\"", " "); //Remove quotes
            // The class !-~ is printable ASCII without the space. Each run of spaces, non-ASCII
            // characters or control characters therefore becomes one space. For example, "café
            // bar" becomes "caf bar".
            s = Regex.Replace(s, @"[^!-~]+", " "); //Replace non printable
            return s;
        }

        /// <summary>
        /// Splits input on spaces into lower-case words, appends them to WordList, and stops after
        /// numberWords spaces or at the end of the text. Returns the lower-cased text read before
        /// the stop position. Errors are logged and give an empty string.
        /// </summary>
        public static string FirstWords(string input, int numberWords, ref List<string> WordList)
        {
            try
            {
                int wordCounter = numberWords;
                string sWord = "";
                // Only the platform newline sequence and tabs are changed to spaces here.
                input = input.Replace(Environment.NewLine, " "); //Remove cr lf
                input = input.Replace("\t", " "); //Remove tabs
                for (int i = 0; i <= (input.Length - 1); i++)
                {
                    if (input[i] == ' ')
                    {
                        // Each space ends a word, even an empty one, and uses up one unit of the
                        // count. For this reason repeated spaces both add empty entries and
                        // shorten the read.
                        WordList.Add(sWord.ToLower());
                        sWord = "";
                        wordCounter = wordCounter - 1;
                    }
                    else
                    {
                        sWord = sWord + input[i];
                    }
                    // The current partial word is added when the loop stops. Example: "a b c" with
                    // numberWords 2 adds "a" and "b", then the count reaches 0 on the second
                    // space, so an empty word is added and "a b" is returned.
                    if (wordCounter == 0 || i == (input.Length - 1))
                    {
                        WordList.Add(sWord.ToLower());//Add last word
                        return input.Substring(0, i).ToLower();
                    }
                }
            }
            catch (Exception e)
            {
                LogError("FirstWords Error", e, "", "Error", true);
            }
            return string.Empty;
        }
        /// <summary>
        /// Uses invariant culture with NumberStyles.Any, so values such as "1,234.5" and "-3e2"
        /// count as numeric.
        /// </summary>
        public static bool IsNumeric(string MayBeANum)
        {
            //***** Test for Numeric -float, int, etc
            if (string.IsNullOrEmpty(MayBeANum)) return false;
            double temp;
            return Double.TryParse(
                Convert.ToString(MayBeANum, System.Globalization.CultureInfo.InvariantCulture),
                NumberStyles.Any, NumberFormatInfo.InvariantInfo,
                out temp);
        }

        /// <summary>
        /// Loads the shared DataSets and sets their primary keys. Returns false on success or if it
        /// has already run, and true when loading stopped with an error. Stopwords, network keyword
        /// lists, shares, TextRegex, UserLog and network configuration come from NetworkConnection.
        /// The local keyword list, local configuration and SourceIndexes come from LocalConnection.
        /// </summary>
        public static bool CreateDataset(string LocalConnection, string NetworkConnection)
        {
            if (bDataSetCreated) return false;

            // The flag is set before any loading, so a failed run is not attempted again by later
            // calls.
            bDataSetCreated = true;

            string sQuery = "SELECT * FROM dbo.Stopwords";
            VistaDBDataAdapter adVDB;
            SqlDataAdapter ad;
            try
            {
                // bNetworkVista and bLocalVista choose between the VistaDB and SQL Server adapters
                // for each connection. Each source is loaded the same way on either path.
                if (bNetworkVista)
                {
                    adVDB = new VistaDBDataAdapter(sQuery, NetworkConnection);
                    adVDB.Fill(Stopwords, "Stopwords");
                }
                else
                {
                    ad = new SqlDataAdapter(sQuery, NetworkConnection);
                    try
                    {
                        ad.Fill(Stopwords, "Stopwords"); //Fill with Stopwords Table
                    }
                    catch
                    {
                        // If the first SQL fill fails, a quick connection test runs. The fill is
                        // retried only when that test passes; otherwise the user is told and
                        // loading stops with true.
                        if (!QuickSQLConnectionTest(Common.NetworkConnection, 10000))
                        {
                            MessageBox.Show("Network database inaccessible. Change Network connection string to Local connection string from License screen to continue.");
                            return true;
                        }
                        ad.Fill(Stopwords, "Stopwords"); //Fill with Stopwords Table
                    }
                }
            }
            catch (Exception e)
            {
                //2103.07.25 SQLServer 2014 Express firewall blocks network at times
                if (e.Message.IndexOf("semaphore timeout") != -1 || e.Message.IndexOf("transport-level error") != -1)
                {
                    MessageBox.Show("Network database inaccessible. Change Network connection string to Local connection string from License screen to continue.");
                    return true;
                }
                if (e.Message.IndexOf("connection was forcibly closed by the remote host") == -1 || !TestSQLConnection(ref Common.NetworkConnection))
                {
                    LogError("CreateDataSet Error", e, "");
                }
            }

            try
            {
                // ********** Create primary key on all tables ******************
                // **Stopwords**
                int iCount = Stopwords.Tables[0].Rows.Count;
                DataTable tableStopwords = Stopwords.Tables["Stopwords"];
                // The key on the Stopword column is what lets GetDocVector call Rows.Find with a
                // word.
                tableStopwords.PrimaryKey = new DataColumn[] { Stopwords.Tables["Stopwords"].Columns["Stopword"] };

                string cmd;
                // **KeywordList**
                sQuery = "SELECT * FROM dbo.KeywordList";
                if (bLocalVista)
                {
                    adVDB = new VistaDBDataAdapter(sQuery, LocalConnection);
                    adVDB.Fill(KeywordList, "KeywordList"); //Fill with KeywordList Table
                }
                else
                {
                    ad = new SqlDataAdapter(sQuery, LocalConnection);
                    ad.Fill(KeywordList, "KeywordList"); //Fill with KeywordList Table
                }
                DataTable tableKeywordList = KeywordList.Tables["KeywordList"];
                tableKeywordList.PrimaryKey = new DataColumn[] { KeywordList.Tables["KeywordList"].Columns["Keyword"] };

                // The network keyword list, network machine name and shares are loaded only when
                // the current environment is not the network one and the network list has not yet
                // been loaded.
                if (sEnv != sEnvNetwork && IsObjNullOrEmpty(KeywordListNetwork.Tables["KeywordList"]))
                {
                    sQuery = "SELECT * FROM dbo.KeywordList";
                    if (bNetworkVista)
                    {
                        adVDB = new VistaDBDataAdapter(sQuery, NetworkConnection);
                        adVDB.Fill(KeywordListNetwork, "KeywordList"); //Fill with KeywordList Table
                    }
                    else
                    {
                        ad = new SqlDataAdapter(sQuery, NetworkConnection);
                        ad.Fill(KeywordListNetwork, "KeywordList"); //Fill with KeywordList Table
                    }
                    DataTable tableKeywordListNetwork = KeywordListNetwork.Tables["KeywordList"];
                    tableKeywordListNetwork.PrimaryKey = new DataColumn[] { KeywordListNetwork.Tables["KeywordList"].Columns["Keyword"] };

                    NetworkMachineName = GetConfig(NetworkConnection, "MachineName", false);

                    if (bNetworkVista)
                    {
                        // The VistaDB query tests [Use] against True, while the SQL Server query
                        // below uses 1 for the same bit column.
                        cmd = "Select * from LocalShares where [Use] = True Order by LocalPath";
                        VistaDBDataAdapter sda = new VistaDBDataAdapter(cmd, NetworkConnection);
                        sda.Fill(Shares);
                    }
                    else
                    {
                        cmd = "Select * from LocalShares where [Use] = 1 Order by LocalPath";
                        SqlDataAdapter sda = new SqlDataAdapter(cmd, NetworkConnection);
                        sda.Fill(Shares);
                    }

                }


                // **Text Regex**
                sQuery = "SELECT * FROM dbo.TextRegex";
                if (bNetworkVista)
                {
                    // The TextRegex, UserLog and SourceIndexes adapters are kept in static fields,
                    // and a command builder is attached to each. Generating the insert and delete
                    // commands here ties those commands to the stored adapters.
                    adTextRegexVDB = new VistaDBDataAdapter(sQuery, NetworkConnection);
                    var builderVDB = new VistaDBCommandBuilder(adTextRegexVDB);
                    VistaDBCommand dmlInsertCommandVDB = builderVDB.GetInsertCommand();
                    VistaDBCommand dmlDeleteCommandVDB = builderVDB.GetDeleteCommand();
                    // AddWithKey with FillSchema brings the table's key and column constraints
                    // into TextRegex before the rows are filled.
                    adTextRegexVDB.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    adTextRegexVDB.FillSchema(TextRegex, SchemaType.Mapped);
                    adTextRegexVDB.Fill(TextRegex, "TextRegex"); //Fill with regex table

                    sQuery = "SELECT * FROM dbo.UserLog";
                    UserLogAdapterVDB = new VistaDBDataAdapter(sQuery, NetworkConnection);
                    var BuilderUserLogVDB = new VistaDBCommandBuilder(UserLogAdapterVDB);
                    var cmdVDB = BuilderUserLogVDB.GetInsertCommand();
                    UserLogAdapterVDB.Fill(UserLog, "UserLog"); //Fill with UserLog table

                    // Configuration rows are split by the Network flag: Network = 1 rows come from
                    // the network database here, and Network = 0 rows come from the local one
                    // below.
                    sQuery = "SELECT * FROM dbo.Configuration where Network = 1";
                    adVDB = new VistaDBDataAdapter(sQuery, NetworkConnection);
                    adVDB.Fill(ConfigurationNetwork, "Configuration"); //Fill with network Configuration Table
                }
                else
                {
                    adTextRegex = new SqlDataAdapter(sQuery, NetworkConnection);
                    var builder = new SqlCommandBuilder(adTextRegex);
                    SqlCommand dmlInsertCommand = builder.GetInsertCommand();
                    SqlCommand dmlDeleteCommand = builder.GetDeleteCommand();
                    adTextRegex.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    adTextRegex.FillSchema(TextRegex, SchemaType.Mapped);
                    adTextRegex.Fill(TextRegex, "TextRegex"); //Fill with regex table

                    sQuery = "SELECT * FROM dbo.UserLog";
                    UserLogAdapter = new SqlDataAdapter(sQuery, NetworkConnection);
                    SqlCommandBuilder BuilderUserLog = new SqlCommandBuilder(UserLogAdapter);
                    var sqlCommand2 = BuilderUserLog.GetInsertCommand();
                    UserLogAdapter.Fill(UserLog, "UserLog"); //Fill with UserLog table

                    sQuery = "SELECT * FROM dbo.Configuration where Network = 1";
                    ad = new SqlDataAdapter(sQuery, NetworkConnection);
                    ad.Fill(ConfigurationNetwork, "Configuration"); //Fill with network Configuration Table
                }
                DataTable tableTextRegex =  TextRegex.Tables["TextRegex"];
                tableTextRegex.PrimaryKey = new DataColumn[] { TextRegex.Tables["TextRegex"].Columns["ID"] };

                if (bLocalVista)
                {
                    sQuery = "SELECT * FROM dbo.Configuration where Network = 0";
                    adVDB = new VistaDBDataAdapter(sQuery, LocalConnection);
                    adVDB.Fill(Configuration, "Configuration"); //Fill with Configuration Table

                    sQuery = "SELECT * FROM dbo.SourceIndexes";
                    adSourceIndexesVDB = new VistaDBDataAdapter(sQuery, LocalConnection);
                    var SourceIndexesBuilderVDB = new VistaDBCommandBuilder(adSourceIndexesVDB);
                    var sourceIndexesCommandVDB = SourceIndexesBuilderVDB.GetInsertCommand();
                    VistaDBCommand dmlDeleteCommandVDB = SourceIndexesBuilderVDB.GetDeleteCommand();
                    adSourceIndexesVDB.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    adSourceIndexesVDB.FillSchema(SourceIndexes, SchemaType.Mapped);
                    adSourceIndexesVDB.Fill(SourceIndexes, "SourceIndexes"); //Fill with SourceIndex Table
                }
                else
                {
                    sQuery = "SELECT * FROM dbo.Configuration where Network = 0";
                    ad = new SqlDataAdapter(sQuery, LocalConnection);
                    ad.Fill(Configuration, "Configuration"); //Fill with Configuration Table

                    sQuery = "SELECT * FROM dbo.SourceIndexes";
                    adSourceIndexes = new SqlDataAdapter(sQuery, LocalConnection);
                    var builderIndexes = new SqlCommandBuilder(adSourceIndexes);
                    SqlCommand dmlInsertCommandIndexes = builderIndexes.GetInsertCommand();
                    SqlCommand dmlDeleteCommandIndexes = builderIndexes.GetDeleteCommand();
                    adSourceIndexes.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                    adSourceIndexes.FillSchema(SourceIndexes, SchemaType.Mapped);
                    adSourceIndexes.Fill(SourceIndexes, "SourceIndexes"); //Fill with SourceIndex Table
                }
                DataTable tableSourceIndexes = SourceIndexes.Tables["SourceIndexes"];
                tableSourceIndexes.PrimaryKey = new DataColumn[] { SourceIndexes.Tables["SourceIndexes"].Columns["ID"] };


                // **Merge Configuration and Network Configuration
                Configuration.Merge(ConfigurationNetwork);

                DataTable tableConfiguration = Configuration.Tables["Configuration"];
                tableConfiguration.PrimaryKey = new DataColumn[] { Configuration.Tables["Configuration"].Columns["name"] };
                return false;
            }
            catch (Exception e)
            {
                LogError("Create Dataset Error", e, "");
                return true;
            }
        }
        
        /// <summary>
        /// True when the text parses exactly as one of the day-first formats under en-GB. The range
        /// check holds for any parsed DateTime, so the result is the outcome of parsing.
        /// </summary>
        public static bool IsLicenseDate(string strDate)
        {
            try
            {
                string[] formats = { "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm:ss tt", "d/M/yyyy H:mm:ss tt", "d/M/yyyy H:mm:ss",
                                     "dd/MM/yyyy hh:mm:ss", "dd/MM/yyyy hh:mm:ss tt", "d/M/yyyy h:mm:ss tt", "d/M/yyyy h:mm:ss" };
                CultureInfo provider = new CultureInfo("en-GB");
                DateTime dateValue = DateTime.ParseExact(strDate, formats, provider, DateTimeStyles.None);

                if (dateValue >= DateTime.MinValue && dateValue <= DateTime.MaxValue) return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tests the text against month-first formats first and then day-first ones, using the
        /// current culture. For example, "08/28/2019 10:00:00" matches MM/dd and "28/08/2019
        /// 14:00:00" matches dd/MM with a 24-hour time.
        /// </summary>
        public static bool IsDate(Object obj)
        {
            //Tests for date in order May/Aug 28, 2019 (between normal dates and TS Dates)
            string strDate = obj.ToString();
            try
            {
                string[] formats = { "MM/dd/yyyy hh:mm:ss", "MM/dd/yyyy hh:mm:ss tt", "M/d/yyyy h:mm:ss tt",  "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm:ss tt", "d/M/yyyy H:mm:ss tt", "d/M/yyyy H:mm:ss",  
                                     "dd/MM/yyyy hh:mm:ss", "dd/MM/yyyy hh:mm:ss tt", "d/M/yyyy h:mm:ss tt", "d/M/yyyy h:mm:ss" };
                DateTime dateValue = DateTime.ParseExact(strDate, formats, CultureInfo.CurrentCulture, DateTimeStyles.None);
                // A value that parses to DateTime.MinValue or MaxValue is still reported as not a
                // date.
                if (dateValue != DateTime.MinValue && dateValue != DateTime.MaxValue) return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Queries WMI network adapter configurations and returns the MacAddress of the first one
        /// that is IP-enabled. Returns an empty string when none is.
        /// </summary>
        public static string GetMACAddress()
        {
            using ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            using ManagementObjectCollection moc = mc.GetInstances();
            String MACAddress = String.Empty;
            foreach (ManagementObject mo in moc)
            {
                // Once an address is found, the loop keeps running only to dispose of the
                // remaining management objects.
                if (MACAddress == String.Empty)
                {
                    if ((bool)mo["IPEnabled"] == true) MACAddress = mo["MacAddress"].ToString();
                }
                mo.Dispose();
            }
            return MACAddress;
        }

        /// <summary>
        /// Shows one message box per drive with its name and type. Volume label and file system
        /// appear only for drives that report IsReady, because reading them from a drive that is
        /// not ready throws.
        /// </summary>
        public static void AllDrives()
        {
            // Show each drive, its type and file system type (if the drive is ready).
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string sDrive = "Drive \t" + drive.Name + "\r\n";
                sDrive = sDrive + "Drive \t" + drive.DriveType + "\r\n";
                if (drive.IsReady == true)
                {
                    sDrive = sDrive + "Volume Label\t" + drive.VolumeLabel + "\r\n";
                    sDrive = sDrive + "File system\t" + drive.DriveFormat + "\r\n";
                }
                MessageBox.Show(sDrive);
            }
        }

        /// <summary>
        /// True when the path contains either folder name anywhere. The search is case-sensitive.
        /// </summary>
        public static bool IsCloudPath(string sPath)
        {
            string[] aDrives = { "OneDrive","GDrive" };
            foreach (string sDrive in aDrives)
            {
                if (sPath.IndexOf(sDrive) != -1) return true;
            }
            return false;
        }
        /// <summary>
        /// Only paths that currently exist can count as network paths. A UNC prefix or a mapped
        /// drive letter of type Network gives true; anything else, including errors, gives false
        /// after logging.
        /// </summary>
        public static bool IsNetworkPath(string sPath)
        {
            //See if string is valid path for existing drives, and if so
            //See if UNC path starts with "\\"
            //See if mapped network letter
            try
            {
                if (File.Exists(sPath) || Directory.Exists(sPath))
                {
                    // A path shorter than two characters throws here, and the catch logs it and
                    // returns false.
                    string sInitial = sPath.Substring(0, 2);
                    if (sInitial == "\\\\") return true;
                    //Check if drive letter and if drive is network, handle exception if path does not exist            
                    DriveInfo drive = new DriveInfo(sPath.Substring(0, 1));
                    if (drive.DriveType == DriveType.Network) return true;

                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                LogError("IsNetwork Path Error", ex, "");
            }
            return false;
        }
        /// <summary>
        /// Unlike IsNetworkPath, this does not require the path to exist. UNC paths and network
        /// drives count as non-NTFS, as does any local drive whose file system is not NTFS.
        /// </summary>
        public static bool IsNonNTFSPath(string sPath)
        {
            //See if UNC path starts with "\\"
            //See if mapped network letter
            //See if not NTFS
            try
            {
                string sInitial = sPath.Substring(0, 2);
                if (sInitial == "\\\\") return true;
                    
                //Check if drive letter and if drive is network, handle exception if path does not exist            
                DriveInfo drive = new DriveInfo(sPath.Substring(0, 1));
                if (drive.DriveType == DriveType.Network) return true;
                // Reading DriveFormat on a drive that is not ready throws, so such drives end in
                // the catch and return false.
                if (drive.DriveFormat != "NTFS") return true;
                return false;                
            }
            catch (Exception ex)
            {
                LogError("IsNonNTFSPath Error", ex, "");
            }
            return false;
        }

        /// <summary>
        /// Returns false for drives formatted NTFS or FAT32 and true for any other format. Any
        /// exception is logged and also gives false.
        /// </summary>
        public static bool IsNonWindows(string sPath)
        {
            //Check if FAT32 or NTFS drive, return FALSE if yes
            try
            {
                string sFormat = "";
                //See if UNC path starts with "\\"
                string sInitial = sPath.Substring(0, 2);
                if (sInitial == "\\\\")
                {
                    DriveInfo dr = new DriveInfo(sPath);
                    sFormat = dr.DriveFormat;
                }
                else
                {                
                    //Check if drive letter and if drive is network, handle exception if path does not exist            
                    DriveInfo drive = new DriveInfo(sPath.Substring(0, 1));
                    sFormat = drive.DriveFormat;                
                }
                if (sFormat == "NTFS" || sFormat == "FAT32") {
                    return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                LogError("IsNonWindows Error", ex, "");
                
            }
            return false;
        }

        /// <summary>
        /// Returns an empty string when the caption spans more than one line, and the caption
        /// unchanged otherwise.
        /// </summary>
        public static string EmptyIfNewLinePresent(string sCaption)
        {
            if (IsNewLinePresent(sCaption)) return "";
            return sCaption;
        }
        
        public static bool IsNewLinePresent(string sCaption)
        {
            // Only the platform newline sequence is searched for, not a lone carriage return or
            // line feed.
            if (sCaption.IndexOf(Environment.NewLine) == -1) return false;
            return true;
        }

        public static bool IsValidEmailAddress(string emailaddress)
        {
            try
            {
                Regex regex = new Regex(@"^[-!#$%&'*+/0-9=?A-Z^_a-z{|}~](\.?[-!#$%&'*+/0-9=?A-Z^_a-z{|}~])*@[a-zA-Z](-?[a-zA-Z0-9])*(\.[a-zA-Z](-?[a-zA-Z0-9])*)+$");
                return regex.IsMatch(emailaddress);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the license key and fills LicenseDetails, the status label and the static license
        /// name and code. An invalid key sets the caller's LicenseDetails to null, except for web
        /// apps started with calling arguments, which continue as a five-user Desktop license.
        /// </summary>
        public static void IsLicensed(ref Label lblStatus, ref Dictionary<string, string> LicenseDetails, string sLicenseConnection, string sWebUser = "", string sLicenseKey = "")
        {
            try
            {
                string sCallingProgram = Common.CallingProgram;

                // With no key passed in, the key is read from the configuration entry named after
                // the calling program plus "LicenseKey".
                if (sLicenseKey == "") sLicenseKey = GetConfig(sLicenseConnection, sCallingProgram + "LicenseKey", false);
                 
                if (sLicenseKey != "")
                {
                    //https://stackoverflow.com/questions/540427/dictionary-associative-array-or-hash
                    string sResult = CheckLicense(sLicenseKey, sLicenseConnection, ref lblStatus, ref LicenseDetails, sWebUser);
                    // The result is judged only by these two substrings in CheckLicense's text.
                    // Any other text is treated as a valid license and shown as the status.
                    if (sResult.IndexOf("Error decoding") != -1 || sResult.IndexOf("Invalid license") != -1)
                    {
                        lblStatus.Text = "Invalid License key '" + sLicenseKey + "'";
                        if (CallingArgsPresent())
                        {
                            if (!IsWebApp()) ShowUserError(lblStatus.Text, "");
                            else //Allow Web users
                            {
                                ShowUserMessage(lblStatus.Text, "");
                                // Add throws if CheckLicense has already put these keys in the
                                // dictionary. That exception reaches the outer catch and is
                                // logged.
                                LicenseDetails.Add("LicenseType", "Desktop"); //Over-ride this for web
                                LicenseDetails.Add("Max Users", "5"); //limit of 5 web users
                                return;
                            }
                        }
                        LicenseDetails = null;
                        return; //Licensing incorrect, cannot continue.
                    }
                    // CheckLicense's refusals come back before it adds these details.
                    if (LicenseDetails.ContainsKey("Company")) LicenseName = LicenseDetails["Company"];
                    // LicenseCode is the ID of the LicenseTypes row whose License column equals
                    // the license type from the details.
                    if (LicenseDetails.ContainsKey("LicenseType")) LicenseCode = LookupInteger(sLicenseConnection, "LicenseTypes", "License", LicenseDetails["LicenseType"], "ID");
                    //Check for over-riding Special Demo license
                    string sResult2 = GetConfig(sLicenseConnection, "DemoLicenseCode", false);
                    // A non-empty DemoLicenseCode configuration value replaces the looked-up code.
                    // A non-numeric value throws in Convert.ToInt32 and is logged, leaving the
                    // status label as it was before this step.
                    if (sResult2 != "")
                    {
                        Common.LicenseCode = Convert.ToInt32(sResult2);
                    }
                    lblStatus.Text = sResult;
                }
                else
                {
                    lblStatus.Text = "License key not found.";
                    // A missing key is only shown as an error dialog when calling arguments are
                    // present. Otherwise only the label shows it, and LicenseDetails is left
                    // unchanged.
                    if (CallingArgsPresent())
                        ShowUserError(lblStatus.Text, "");
                }
            }
            catch (Exception ex)
            {
                LogError("IsLicensed Error", ex, "");
            }
        }
    }
}
