namespace SimilarFiles.Properties
{
    /// <summary>
    /// The two help pages of the Advanced Search form.
    /// </summary>
    internal static class Resources
    {
        internal static string Advanced_Query_Syntax1 =>
            "<html><body><h3>Advanced Query Syntax</h3><ul>" +
            "<li><b>word</b> - items that contain the word; several words must all occur</li>" +
            "<li><b>word1 OR word2</b>, <b>word1 AND word2</b> - either or both</li>" +
            "<li><b>Keywords: \"tag\"</b> - items whose Keywords property holds the tag</li>" +
            "<li><b>name:~ \"*[*tag*].*\"</b> - files whose name holds the tag</li>" +
            "<li><b>store:file</b>, <b>store:mapi</b> - files only, emails only</li>" +
            "</ul></body></html>";

        internal static string Search_Hints =>
            "<html><body><h3>Search Hints</h3><ul>" +
            "<li>Tick tags and press Create Query to write the query, or Create &amp;&amp; Search to run it.</li>" +
            "<li>With two or more tags, AND needs all of them and OR any of them.</li>" +
            "<li>Press Enter in the query box to search; recent queries stay in its list.</li>" +
            "</ul></body></html>";
    }
}
