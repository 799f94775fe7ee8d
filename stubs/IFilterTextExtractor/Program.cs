// Stand-in for IFilterTextExtractor.exe, the helper that comes with FindAlike and extracts a file's
// text with Windows IFilter: IFilterTextExtractor <file> <Out.txt> <Err.txt>. The text goes to
// Out.txt (read through the IFilterTextReader stand-in); Err.txt is written only on failure.
using System;
using System.IO;
using IFilterTextReader;

static class Program
{
    static int Main(string[] args)
    {
        File.WriteAllText(args[1], "");
        try
        {
            using (TextReader reader = new FilterReader(args[0]))
                File.WriteAllText(args[1], reader.ReadToEnd());
            return 0;
        }
        catch (Exception ex)
        {
            File.WriteAllText(args[2], ex.Message);
            return 1;
        }
    }
}
