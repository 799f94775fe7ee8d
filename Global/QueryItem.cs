using System;

namespace Global
{
    /// <summary>
    /// One recent query: the query text and when it was run.
    /// </summary>
    public class QueryItem
    {
        public string Item { get; set; }
        public DateTime ItemDate { get; set; }

        public QueryItem(string item, DateTime itemDate)
        {
            Item = item;
            ItemDate = itemDate;
        }
    }
}
