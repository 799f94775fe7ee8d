// Stand-in for the Windows Search API (SearchAPILib): its query helper turns the code's AQS
// queries (words, Keywords:, name:~, store:, AND/OR) into Windows Search SQL. Running that SQL
// needs the Windows Search OLE DB provider, which no machine here has.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SearchAPILib
{
    public class CSearchManager
    {
        public CSearchCatalogManager GetCatalog(string pszCatalog) => new CSearchCatalogManager(pszCatalog);
    }

    public class CSearchCatalogManager
    {
        readonly string catalog;
        internal CSearchCatalogManager(string catalog) { this.catalog = catalog; }
        public ISearchQueryHelper GetQueryHelper() => new CSearchQueryHelper(catalog);
    }

    public interface ISearchQueryHelper
    {
        string QuerySelectColumns { get; set; }
        string GenerateSQLFromUserQuery(string pszQuery);
    }

    public class CSearchQueryHelper : ISearchQueryHelper
    {
        readonly string catalog;
        internal CSearchQueryHelper(string catalog) { this.catalog = catalog; }
        public string QuerySelectColumns { get; set; } = "\"System.ItemUrl\"";

        public string GenerateSQLFromUserQuery(string pszQuery)
        {
            var terms = new List<string>();
            string join = "";
            foreach (Match m in Regex.Matches(pszQuery ?? "", "(\\S+:)?(\"[^\"]*\"|\\([^)]*\\)|\\S+)"))
            {
                string t = m.Value;
                if (t == "AND" || t == "OR") { join = " " + t + " "; continue; }
                string prop = m.Groups[1].Value.TrimEnd(':').ToLowerInvariant();
                string value = m.Groups[2].Value.Trim('"', '(', ')').Replace("'", "''");
                string cond;
                if (prop == "store") cond = "SCOPE='" + (value == "mapi" ? "mapi:" : "file:") + "'";
                else if (prop == "name") cond = "\"System.FileName\" LIKE '%" + value.TrimStart('~') + "%'";
                else if (prop == "keywords") cond = "CONTAINS(\"System.Keywords\",'\"" + value + "\"')";
                else cond = "CONTAINS(*,'\"" + (prop == "" ? value : t.Replace("'", "''")) + "*\"')";
                terms.Add((terms.Count == 0 ? "" : (join == "" ? " AND " : join)) + cond);
                join = "";
            }
            return "SELECT " + QuerySelectColumns + " FROM \"" + catalog + "\"..SCOPE() WHERE " + (terms.Count == 0 ? "1=1" : string.Concat(terms));
        }
    }
}
