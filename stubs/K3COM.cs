// Stand-in for the Klarity classifier (K3COM): LoadConceptSet reads a concept set from a text file,
// one concept a line as "Concept: word word ...". ProcessDocument returns K3Results XML with the most
// frequent words as Keywords and, as Concepts, each concept whose share of words found in the text
// reaches ConceptThreshold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;

namespace K3COM
{
    public class CCategoriser
    {
        readonly List<Dictionary<string, string[]>> conceptSets = new List<Dictionary<string, string[]>>();

        public double ConceptThreshold { get; set; }
        public int NoOfKeywords { get; set; } = 5;
        public int NoOfSentences { get; set; }
        public bool RestrictKeywords { get; set; }

        public int LoadConceptSet(string Name, string LicenseKey, string Location)
        {
            var set = new Dictionary<string, string[]>();
            foreach (string line in File.ReadAllLines(Location))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    set[line.Substring(0, colon).Trim()] = Words(line.Substring(colon + 1)).Distinct().ToArray();
            }
            conceptSets.Add(set);
            return conceptSets.Count;
        }

        static IEnumerable<string> Words(string text) =>
            Regex.Matches(text.ToLowerInvariant(), "[a-z][a-z'-]{2,}").Cast<Match>().Select(m => m.Value);

        public string ProcessDocument(string Document, int ConceptHandle)
        {
            var words = Words(Document).ToList();
            var found = new HashSet<string>(words);
            var keywords = words.GroupBy(w => w).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Take(NoOfKeywords).Select(g => g.Key);
            var concepts = conceptSets[ConceptHandle - 1]
                .Select(c => new { c.Key, Score = c.Value.Length == 0 ? 0 : (double)c.Value.Count(found.Contains) / c.Value.Length })
                .Where(c => c.Score > 0 && c.Score >= ConceptThreshold);
            return "<K3Results><Keywords>" + string.Concat(keywords.Select(k => "<String>" + SecurityElement.Escape(k) + "</String>")) +
                "</Keywords><Concepts>" + string.Concat(concepts.Select(c => "<ConceptResult><Name>" + SecurityElement.Escape(c.Key) +
                "</Name><Score>" + c.Score.ToString(System.Globalization.CultureInfo.InvariantCulture) + "</Score></ConceptResult>")) +
                "</Concepts></K3Results>";
        }
    }
}
