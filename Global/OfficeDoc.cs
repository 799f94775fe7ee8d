/*
 * Wraps one Word, Excel or PowerPoint document through Office interop, choosing the application
 * from the file's extension. Open stores that extension in a static field and saves the ids of
 * Office processes already running into Common.lst1. GetContent, GetOfficeMetadata, SetKeywords
 * and Close all branch on that stored extension, so Open must run first. Close quits the
 * application, lists the processes again, and kills the single new one that Open started. Close
 * and SetKeywords return true on failure and false on success.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace Global
{
    public class OfficeDoc
    {
        /// <summary>
        /// Only the document and application pair matching the opened extension is set; the other
        /// fields stay null.
        /// </summary>
        Word.Document wordDoc = null;
        Word.Application wordApp = null;
        Excel.Workbook excelDoc = null;
        Excel.Application excelApp = null;
        PowerPoint._Presentation powerpointDoc = null;
        PowerPoint.Application powerpointApp = null;
        /// <summary>
        /// Static, so it holds the extension from the most recent Open across every instance, and
        /// each instance's methods branch on it.
        /// </summary>
        static string sExt = "";
        /// <summary>
        /// Missing.Value is passed by ref for each optional COM argument, so Word uses its
        /// defaults.
        /// </summary>
        object objNull = System.Reflection.Missing.Value;
        static bool bSuppressInteractive = false;

        /// <summary>
        /// The path given to Open; here it appears only in Close's error message.
        /// </summary>
        string sOfficeDoc = "";

        public OfficeDoc()
        {

        }


        /// <summary>
        /// Opens sFile in a new instance of its Office application. The extension is cut to four
        /// characters as ReadFileContent does, and the running process ids are noted first so that
        /// Close can find the instance this call started.
        /// </summary>
        public void Open(string sFile)
        {
            sOfficeDoc = sFile;
            sExt = System.IO.Path.GetExtension(sFile).ToLower();
            // For example ".docx" becomes ".doc" and ".xlsm" becomes ".xls", so newer formats take
            // the same branches as the older ones.
            if (sExt.Length > 4) sExt = sExt.Substring(0, 4);
            // Boxed because Word's Documents.Open takes its arguments as ref object.
            object objFile = sFile;
            switch (sExt)
            {
                case ".doc":
                case ".dot":
                    // GetProcessesByName runs here, so the saved ids are fixed now even though
                    // Select is deferred.
                    Common.lst1 = Process.GetProcessesByName("WINWORD").Select(p => p.Id);
                    wordApp = new Word.Application();
                    wordDoc = wordApp.Documents.Open(ref objFile, ref objNull, ref objNull, ref objNull, ref objNull, ref objNull,
                        ref objNull, ref objNull, ref objNull, ref objNull, ref objNull, ref objNull, ref objNull, ref objNull,
                        ref objNull, ref objNull);
                    break;
                case ".xls":
                case ".xlt":
                    Common.lst1 = Process.GetProcessesByName("EXCEL").Select(p => p.Id);
                    excelApp = new Excel.Application();
                    excelDoc = excelApp.Workbooks.Open(sFile);
                    break;
                case ".ppt":
                case ".pot":
                    Common.lst1 = Process.GetProcessesByName("POWERPNT").Select(p => p.Id);
                    powerpointApp = new PowerPoint.Application();
                    // The three msoFalse values are ReadOnly, Untitled and WithWindow, so the
                    // presentation opens editable and without a window.
                    powerpointDoc = powerpointApp.Presentations.Open(sFile, Microsoft.Office.Core.MsoTriState.msoFalse,
                        Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
                    break;
                default:
                    // Only logs; no application is started, and later calls with this extension
                    // fall to their default branches.
                    Common.LogError("File with Extension " + sExt + " cannot be opened as it is not Word, Powerpoint or Excel file", new Exception());
                    break;
            }
        }

        /// <summary>
        /// The text of the open document: Word paragraphs, Excel used cells, PowerPoint text frames.
        /// </summary>
        public string GetContent()
        {
            string sContent = "";
            // An unmatched extension returns an empty string.
            switch (sExt)
            {
                case ".doc":
                case ".dot":
                    // Each paragraph's range text ends with its paragraph mark, so paragraphs stay
                    // separated in the result.
                    foreach (Word.Paragraph para in wordDoc.Paragraphs)
                        sContent += para.Range.Text;
                    break;
                case ".xls":
                case ".xlt":
                    // Worksheets is 1-based, as COM collections are.
                    for (int i = 1; i <= excelDoc.Worksheets.Count; i++)
                    {
                        Excel.Range aRange = ((Excel.Worksheet)excelDoc.Worksheets[i]).UsedRange;
                        object[,] anArray = (object[,])aRange.get_Value(Excel.XlRangeValueDataType.xlRangeValueDefault);
                        // A foreach over the two-dimensional array visits cells row by row; empty
                        // cells are null and are skipped.
                        foreach (object cell in anArray)
                            if (cell != null) sContent += cell.ToString() + " ";
                    }
                    break;
                case ".ppt":
                case ".pot":
                    // Only shapes that have a text frame and whose frame holds text add to the
                    // result.
                    for (int i = 1; i <= powerpointDoc.Slides.Count; i++)
                        foreach (PowerPoint.Shape shp in powerpointDoc.Slides[i].Shapes)
                            if (shp.HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue && shp.TextFrame.HasText == Microsoft.Office.Core.MsoTriState.msoTrue)
                                sContent += shp.TextFrame.TextRange.Text + " ";
                    break;
            }
            return sContent;
        }

        public void SetInteractive(bool InteractiveStatus)
        {
            // Stored as given in a static field shared by all instances.
            bSuppressInteractive = InteractiveStatus;

        }

        /// <summary>
        /// Returns true if anything failed or the new process could not be picked out. Returns
        /// false only after that process has been killed.
        /// </summary>
        public bool Close()
        {
            String sProcessName = "";
            bool bRet;
            Exception e;

            try
            {
                switch (sExt)
                {
                    case ".doc":
                    case ".dot":

                        // Closes without saving, so any changes not already saved by SetKeywords
                        // are discarded.
                        object objValue = Word.WdSaveOptions.wdDoNotSaveChanges;
                        wordDoc.Close(ref objValue, ref objNull, ref objNull);
                        wordApp.Quit(ref objNull, ref objNull, ref objNull);
                        Common.lst2 = Process.GetProcessesByName("WINWORD").Select(p => p.Id);
                        // The new ids are those in lst2 that are not in lst1. For example, lst1
                        // {100} and lst2 {100, 204} give pId {204}. The query runs when Count and
                        // First read it below.
                        Common.pId = Common.lst2.Cast<Int32>().Where(i2 => !Common.lst1.Cast<Int32>().Select(i1 => i1).Contains(i2));
                        sProcessName = "Word";
                        break;

                    case ".xls":
                    case ".xlt":
                        // The false argument closes the workbook without saving changes.
                        excelDoc.Close(false, Type.Missing, Type.Missing);
                        excelApp.Quit();
                        Common.lst2 = Process.GetProcessesByName("EXCEL").Select(p => p.Id);
                        Common.pId = Common.lst2.Cast<Int32>().Where(i2 => !Common.lst1.Cast<Int32>().Select(i1 => i1).Contains(i2));
                        sProcessName = "Excel";
                        break;

                    case ".ppt":
                    case ".pot":
                        powerpointDoc.Close();
                        powerpointApp.Quit();
                        Common.lst2 = Process.GetProcessesByName("POWERPNT").Select(p => p.Id);
                        Common.pId = Common.lst2.Cast<Int32>().Where(i2 => !Common.lst1.Cast<Int32>().Select(i1 => i1).Contains(i2));
                        sProcessName = "PowerPoint";
                        break;

                    default:
                        e = new Exception();
                        // Returns true without quitting any application or touching any process.
                        Common.LogError("Process with File Extension " + sExt + " open cannot be closed as it is not Word, Powerpoint or Excel extension", e);
                        return true;
                }

                try
                {
                    // With two or more new processes the one Open started cannot be told apart, so
                    // none is killed. With zero, First throws, and the catch below logs it and
                    // returns true.
                    if (Common.pId.Count()>1)
                    {
                        e= new Exception();
                        Common.LogError("More than one instance of " + sProcessName + " created", e);
                        return true;
                    }
                    // Kills the process started by Open after Quit has been called.
                    Common.KillProc(Common.pId.First());
                }
                catch (Exception error)
                {
                    e = error;
                    Common.LogError("Error closing created " + sProcessName + " Instance", e);
                    return true;
                }

                bRet = false;
            }
            catch (Exception error)
            {
                e = error;
                Common.LogError("Error closing created Office Instance  for " + sProcessName + " from " + sOfficeDoc, e);
                return true;
            }

            return bRet;
        }

        /// <summary>
        /// Decides only by matching the file name against Common.sTextRegex, ignoring case; the
        /// file itself is not opened.
        /// </summary>
        public static bool IsOffice(string sFile)
        {
            if (Common.RegexMatch(sFile, Common.sTextRegex, RegexOptions.IgnoreCase))
                return true;
            else
                return false;
        }


        /// <summary>
        /// Returns the value of a built-in document property, or an empty string for an unsupported
        /// extension or any error. bShowError is passed on to LogError in both of those cases.
        /// </summary>
        public string GetOfficeMetadata(string PropertyName, bool bShowError = true)
        {
            try
            {
                object objDocument = null;

                switch (sExt)
                {
                    case ".doc":
                    case ".dot":
                        objDocument = wordDoc.BuiltInDocumentProperties;
                        break;
                    case ".xls":
                    case ".xlt":
                        // Excel spells this member BuiltinDocumentProperties, with a lowercase i.
                        objDocument = excelDoc.BuiltinDocumentProperties;
                        break;
                    case ".ppt":
                    case ".pot":
                        objDocument = powerpointDoc.BuiltInDocumentProperties;
                        break;
                    default:
                        Exception e = new Exception();
                        Common.LogError("File with Extension " + sExt + " cannot have property " + PropertyName + " retrieved  as it is not Word, Powerpoint or Excel file", e, "", "Error", bShowError);
                        return "";
                }

                Type type = objDocument.GetType();
                // The properties collection is late bound, so the named entry and then its Value
                // are fetched with InvokeMember. For example, "Keywords" gets that property object
                // and then reads its Value.
                object outputPref = type.InvokeMember("Item", BindingFlags.GetProperty, null, objDocument, new object[] { PropertyName });
                Type type2 = outputPref.GetType();
                object outputPref2 = type2.InvokeMember("Value", BindingFlags.GetProperty, null, outputPref, new object[] { });
                return Common.NullToEmpty(outputPref2);
            }
            catch (Exception e)
            {
                Common.LogError("GetOfficeMetadata Error", e, "", "Error", bShowError);
                return "";
            }
        }

        /// <summary>
        /// Sets a built-in property and saves the file, returning false on success. Only ".doc",
        /// ".xls" and ".ppt" are accepted; ".dot", ".xlt" and ".pot" reach the default branch and
        /// return true. COM errors are not caught here and reach the caller.
        /// </summary>
        public bool SetKeywords(string PropertyName, string PropertyValue)
        {
            switch (sExt)
            {
                case ".doc":
                    object objDocument = wordDoc.BuiltInDocumentProperties;
                    
                    Type type = objDocument.GetType();
                    // The Word branch sets Item with a name and a value in one call, and always
                    // targets "Keywords" whatever PropertyName holds.
                    type.InvokeMember("Item", BindingFlags.SetProperty, null, objDocument, new object[] { "Keywords", PropertyValue });
                    // Saving here is what keeps the change, because Close later discards unsaved
                    // edits.
                    wordDoc.Save();
                    return false;

                case ".xls":
                    objDocument = excelDoc.BuiltinDocumentProperties;
                    type = objDocument.GetType();
                    object outputPref = type.InvokeMember("Item", BindingFlags.GetProperty, null, objDocument, new object[] { PropertyName });
                    Type type2 = outputPref.GetType();
                    // Excel and PowerPoint fetch the named property object and set its Value.
                    type2.InvokeMember("Value", BindingFlags.SetProperty, null, outputPref, new object[] { PropertyValue });
                    excelDoc.Save();
                    return false;


                case ".ppt":
                    objDocument = powerpointDoc.BuiltInDocumentProperties;
                    type = objDocument.GetType();
                    outputPref = type.InvokeMember("Item", BindingFlags.GetProperty, null, objDocument, new object[] { PropertyName });
                    type2 = outputPref.GetType();
                    type2.InvokeMember("Value", BindingFlags.SetProperty, null, outputPref, new object[] { PropertyValue });
                    powerpointDoc.Save();
                    return false;

                default:
                    Exception e = new Exception();
                    Common.LogError("File with Extension " + sExt + " cannot have property " + PropertyName + " set  as it is not Word, Powerpoint or Excel file", e);
                    return true;
            }
        }
    }
}
