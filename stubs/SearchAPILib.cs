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

        /// <summary>
        /// AQS to SQL: "prop: value" with or without the space; "name:~ pattern" as a LIKE with * as
        /// its wildcard; "store:" as the scope of all the other terms, which are grouped behind it.
        /// </summary>
        public string GenerateSQLFromUserQuery(string pszQuery)
        {
            var scopes = new List<string>();
            string terms = "", join = "";
            foreach (Match m in Regex.Matches(pszQuery ?? "", "(?:(\\w+):\\s*(~?)\\s*)?(\"[^\"]*\"|\\([^)]*\\)|\\S+)"))
            {
                string t = m.Value;
                if (t == "AND" || t == "OR") { join = " " + t + " "; continue; }
                string prop = m.Groups[1].Value.ToLowerInvariant();
                string value = m.Groups[3].Value.Trim('"', '(', ')').Replace("'", "''");
                string cond;
                if (prop == "store") { scopes.Add("SCOPE='" + (value == "mapi" ? "mapi:" : "file:") + "'"); continue; }
                if (prop == "name") cond = "\"System.FileName\" LIKE '" + (m.Groups[2].Value == "~" ? Regex.Replace(value, "[\\[%_]", "[$0]").Replace('*', '%') : "%" + value + "%") + "'";
                else if (prop == "keywords") cond = "CONTAINS(\"System.Keywords\",'\"" + value + "\"')";
                else cond = "CONTAINS(*,'\"" + (prop == "" ? value : t.Replace("'", "''")) + "*\"')";
                terms += (terms == "" ? "" : (join == "" ? " AND " : join)) + cond;
                join = "";
            }
            if (terms != "" && scopes.Count > 0) terms = "(" + terms + ")";
            if (terms != "") scopes.Add(terms);
            return "SELECT " + QuerySelectColumns + " FROM \"" + catalog + "\"..SCOPE() WHERE " + (scopes.Count == 0 ? "1=1" : string.Join(" AND ", scopes));
        }
    }
}
