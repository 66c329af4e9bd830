using System;

partial class Program
{
    /// <summary>
    /// clean FILE: removes the Word customisation content from FILE and prints the result (1 when
    /// processed, 0 when a Word call failed).
    /// </summary>
    static int Clean(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: clean FILE");
            return 2;
        }
        // Loads the Word stand-in, as COM registration makes Word findable on Windows.
        _ = typeof(Microsoft.Office.Interop.Word.Application).Assembly;
        int result = new OfficeApi.DocProp().RemoveAll(args[0]);
        Console.WriteLine(result);
        return result == 1 ? 0 : 1;
    }
}
