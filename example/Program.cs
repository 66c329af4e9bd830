/*
 * Sends the first argument to one of four jobs and hands that job the remaining arguments; an
 * unknown or missing job prints the usage and returns 2. OneC runs the 1C caller's queries in
 * turn, reads each result by count and index right after its call, and then closes the log.
 */
using System;
using System.Globalization;
using System.Linq;

/// <summary>
/// The libraries' example: does the host's part for each job and prints what the library gives.
/// </summary>
partial class Program
{
    static int Main(string[] args)
    {
        string[] rest = args.Skip(1).ToArray();
        switch (args.Length > 0 ? args[0] : "")
        {
            case "1c": return OneC(rest);
            case "clean": return Clean(rest);
            case "docx": return Docx(rest);
            case "xlsx": return Xlsx(rest);
        }
        Console.WriteLine("usage: example 1c FOLDER COMPANY FROM TO ACCOUNTS1 ACCOUNTS2 ACCOUNTS3");
        Console.WriteLine("       example clean FILE.docx");
        Console.WriteLine("       example docx FILE.docx");
        Console.WriteLine("       example xlsx FILE.xlsx SHEET RANGE");
        return 2;
    }

    /// <summary>
    /// 1c FOLDER COMPANY FROM TO ACCOUNTS1 ACCOUNTS2 ACCOUNTS3: dates as yyyy-MM-dd, account
    /// lists comma-separated.
    /// </summary>
    static int OneC(string[] args)
    {
        // The host's part: the connector's class is made known, as COM registration would.
        Console.WriteLine("connector: " + typeof(Stubs.COMConnector).FullName);
        // The folder goes in quoted as a file infobase, the form that COMConnector.Connect
        // matches.
        string connection = "File=\"" + args[0] + "\"";
        // ParseExact throws FormatException for any date that is not written as yyyy-MM-dd.
        DateTime from = DateTime.ParseExact(args[2], "yyyy-MM-dd", CultureInfo.InvariantCulture);
        DateTime to = DateTime.ParseExact(args[3], "yyyy-MM-dd", CultureInfo.InvariantCulture);
        // Each comma in an account list becomes the character 0x12 before the lists reach the
        // caller; subs[0] to subs[2] are read below, so all three lists must be given.
        string[] subs = args.Skip(4).Take(3).Select(a => a.Replace(',', '\x12')).ToArray();

        _1CInterface.c1CInterfaceCaller caller = new _1CInterface.c1CInterfaceCaller();
        string info = "";
        Console.WriteLine("Call1CDiagnostic: " + caller.Call1CDiagnostic(connection, ref info));
        Console.Write(info);

        Console.WriteLine("Call1CCompanies: " + caller.Call1CCompanies(connection));
        // Each count is read right after the call for the same subject: CompanyCount after
        // Call1CCompanies, SubCount after Call1CCompanySub, and so on.
        for (int i = 0; i < caller.CompanyCount; i++)
            Console.WriteLine(caller.Companies(i));
        Console.WriteLine("Call1CCompanySub: " + caller.Call1CCompanySub(connection));
        for (int i = 0; i < caller.SubCount; i++)
            Console.WriteLine(caller.Sub(i));
        Console.WriteLine("Call1CTLB: " + caller.Call1CTLB(connection, args[1], from, to));
        for (int i = 0; i < caller.TLBCount; i++)
            Console.WriteLine(caller.TLB(i));
        Console.WriteLine("Call1CIncomeStatement: " + caller.Call1CIncomeStatement(connection, args[1], subs[0], subs[1], subs[2], from, to));
        for (int i = 0; i < caller.StatementCount; i++)
            Console.WriteLine(caller.Statement(i));
        caller.CloseLog();
        return 0;
    }
}
