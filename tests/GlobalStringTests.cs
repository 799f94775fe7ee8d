/*
 * Pins down the behaviour of Common's string and value helpers with small fixed inputs and exact
 * expected outputs. Each assertion is one worked case, including edge cases such as a missing
 * marker, nested parentheses, null and all-null arrays, and an invalid regular expression. The
 * validation test runs inside Dialogs.Run, which records every message box text so that the
 * refusal wording can be compared exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Global;
using Xunit;

namespace FindAlike.Tests
{
    /// <summary>Strings and values (group 8 of the library's calls).</summary>
    public class GlobalStringTests
    {
        [Fact]
        public void TextIsCutBetweenMarkersAndShaped()
        {
            Assert.Equal("b", Common.betweenStrings("<td>b</td>", "<td>", "</td>"));
            // When a marker is absent the result is the empty string, not null.
            Assert.Equal("", Common.betweenStrings("no marker", "<td>", "</td>"));
            // The markers are passed as regular expressions here, so the square brackets are
            // escaped.
            Assert.Equal("a,b", Common.TextBetween("x[!TS!,a,b].docx", @"\[!TS!,", @"\]"));
            Assert.Equal("mid", Common.ExtractBetween("(mid)", "(", ")"));
            var found = new List<Tuple<string, string>>();
            // The input has three opening parentheses, one of them nested, and the expected count
            // is two.
            Common.ExtractBetweenParentheses(ref found, "a (one) b (two (three))");
            Assert.Equal(2, found.Count);
            Assert.Equal("abc", "abcdef".Truncate(3));
            Assert.Equal("def", "abcdef".Right(3));
            // The second '.' in "a.b.c" sits at zero-based index 3.
            Assert.Equal(3, Common.IndexOfNth("a.b.c", '.', 2));
            // Only the text after the last dot is kept, and it is lower-cased: "Report.v2.DOCX"
            // gives "docx".
            Assert.Equal("docx", Common.GetAfterLastDot("Report.v2.DOCX"));
            // The suffix is added only when it is missing, so this call and the next give the same
            // path.
            Assert.Equal("C:\\d\\", Common.MakeStringEndWith("C:\\d", "\\"));
            Assert.Equal("C:\\d\\", Common.MakeStringEndWith("C:\\d\\", "\\"));
            // ",a," matches at index 0 and again at index 4, giving 2.
            Assert.Equal(2, Common.CountStringOccurrences(",a,b,a,", ",a,"));
            Assert.Equal("C:\\data\\", "C:\\data".WithEnding("\\"));
            Assert.True("/tmp/a/b".IsSubPathOf("/tmp/a"));
            // A plain prefix test would accept "/tmp/ab"; the expected false shows that the parent
            // path must end at a separator.
            Assert.False("/tmp/ab".IsSubPathOf("/tmp/a"));
        }

        [Fact]
        public void ValuesAreRecognised()
        {
            Assert.Equal("", Common.NullToEmpty((object)null));
            Assert.Equal("", Common.NullToEmpty((string)null));
            Assert.True(Common.IsObjNullOrEmpty(""));
            // Zero is a value, so it does not count as empty.
            Assert.False(Common.IsObjNullOrEmpty(0));
            // The lower-case .docx pattern matches "DOCX", so matching ignores case.
            Assert.True(Common.RegexMatch("Report.DOCX", @"\.docx$"));
            Assert.True(Common.RegexValid("x", "[a-z]+"));
            // A pattern that cannot be parsed gives false rather than an exception.
            Assert.False(Common.RegexValid("x", "[a-z"));
            // Thousands separators are accepted.
            Assert.True(Common.IsNumeric("1,234.5"));
            Assert.False(Common.IsNumeric("12a"));
            Assert.True(Common.IsDate("12/25/2026 3:04:05 PM"));
            Assert.False(Common.IsDate("Christmas"));
            Assert.True(Common.IsDoubleRealNumber("2.5"));
            // NaN is refused even though double.Parse accepts it.
            Assert.False(Common.IsDoubleRealNumber("NaN"));
            Assert.True(Common.IsValidEmailAddress("ann.author@example.com"));
            Assert.False(Common.IsValidEmailAddress("ann@"));
            // AllUnicode asks whether every character is non-ASCII; AnyUnicode asks whether at
            // least one is.
            Assert.True(Common.AllUnicode("日本"));
            Assert.False(Common.AllUnicode("日a"));
            Assert.True(Common.AnyUnicode("a日"));
            // The digest is expected as upper-case hexadecimal.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Common.CalculateMD5Hash("abc"));
            Assert.Equal(new[] { "a", "b" }, Common.ToStringArray(new[] { "a", "b" }));
            // A scalar becomes a one-element array of its string form, and null gives an empty
            // array.
            Assert.Equal(new[] { "7" }, Common.ToStringArray(7));
            Assert.Equal(new[] { "C:\\FindAlike" }, Common.ToStringArray("C:\\FindAlike"));
            Assert.Empty(Common.ToStringArray(null));
            // An array of two null elements becomes a single empty string.
            Assert.Equal(new[] { "" }, Common.ToStringArray(new string[2]));
            Assert.True(Common.ArrayNotNullorEmpty(new[] { "a" }));
            Assert.False(Common.ArrayNotNullorEmpty(new string[0]));
            Assert.True(Common.IsFileID("C:\\Docs\\a.docx"));
            Assert.True(Common.IsFileID("\\\\server\\share"));
            // A drive path or a UNC path counts as a file ID; a bare number does not.
            Assert.False(Common.IsFileID("12345"));
        }

        [Fact]
        public void ValidationRefusesWithItsMessage()
        {
            bool ok = true;
            var shown = Dialogs.Run(() =>
            {
                Assert.True(Common.ValidateInteger("Max Words", "50", 1, 100));
                // 500 lies outside 1..100, so this call returns false and shows one message; the
                // first call passes and shows none.
                ok = Common.ValidateInteger("Max Words", "500", 1, 100);
            });
            Assert.False(ok);
            // The two spaces after the field name are part of the expected text.
            Assert.Equal(new[] { "Max Words  must be less than 100" }, shown.ToArray());
            shown = Dialogs.Run(() => ok = Common.ValidateFloat("Threshold", "x"));
            Assert.False(ok);
            // Only the start of this message is fixed.
            Assert.StartsWith("Threshold  not convertible to float", shown.Single());
            shown = Dialogs.Run(() => ok = Common.ValidateFloat("Threshold", "0.05", 0.1, 1));
            // 0.05 is below the minimum of 0.1, so the lower-bound message is shown.
            Assert.Equal(new[] { "Threshold  must be greater than 0.1" }, shown.ToArray());
        }
    }
}
