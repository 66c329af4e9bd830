/*
 * Drives c1CInterfaceCaller's company, subconto, trial balance, income statement and diagnostic
 * calls against a folder where each source is a .txt file of tab-separated records. Each call
 * takes the connection string and fills a list whose count and indexed getter (Companies, Sub,
 * TLB, Statement) are read afterwards, so a test calls before it reads. xUnit creates a new
 * instance per test, so each test gets its own folder and caller. Dispose closes the caller's log
 * and deletes the folder.
 */
using System;
using System.IO;
using _1CInterface;
using Xunit;

/// <summary>
/// Job A: c1CInterfaceCaller through the connector stand-in, on an infobase folder written here.
/// </summary>
public class OneCTests : IDisposable
{
    /// <summary>
    /// The Guid in N form is 32 hex digits with no hyphens, so each instance gets its own folder
    /// name.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "ib-" + Guid.NewGuid().ToString("N"));
    readonly string connection;
    readonly c1CInterfaceCaller caller = new c1CInterfaceCaller();
    static readonly DateTime From = new DateTime(2026, 1, 1), To = new DateTime(2026, 12, 31);

    public OneCTests()
    {
        // The host's part: the connector's class is loaded, as COM registration would make it known.
        Assert.NotNull(typeof(Stubs.COMConnector).Assembly);
        Directory.CreateDirectory(folder);
        // The path is quoted inside File=. The failure test reuses this form with a folder that
        // does not exist.
        connection = "File=\"" + folder + "\"";
        Write("Справочник.Организации", "ООО Ромашка", "АО Василёк");
        Write("ПланСчетов.Хозрасчетный.ВидыСубконто", "51\tРасчетные счета\tБанковские счета\t1", "90.01\tВыручка\t\t2");
        // The first record's 70-character name comes back cut to 60 characters, and the other
        // company's row is left out of that company's trial balance.
        Write("AccountingRegister.Хозрасчетный.BalanceAndTurnovers",
              "ООО Ромашка\t51\t" + new string('Я', 70) + "\t23456.78\t0",
              "АО Василёк\t51\tРасчетные счета\t999\t0",
              "ООО Ромашка\t60.01\tПоставщики\t0\t1234567.5");
        // Fields run: company, code, account, name, second name, then two amounts. The rows with
        // an empty account or account 91, and the other company's row, are the ones the statement
        // test leaves out of its three.
        Write("РегистрБухгалтерии.Хозрасчетный.Обороты",
              "ООО Ромашка\tPNL-90.01-62.01-00012\t90.01\tТовары\tТовары\t0\t50000.00",
              "ООО Ромашка\tPNL-44\t44\tРасходы\tРасходы\t3000\t0",
              "ООО Ромашка\tPNL-6\"2\t6\"2\tКавычки\tКавычки\t1.5\t0",
              "ООО Ромашка\tPNL-\t\tБез счета\tБез счета\t9\t9",
              "ООО Ромашка\tPNL-91\t91\tНе выбран\tНе выбран\t7\t0",
              "АО Василёк\tPNL-90.01-62.01-00001\t90.01\tУслуги\tУслуги\t0\t777");
    }

    void Write(string source, params string[] lines)
    {
        File.WriteAllLines(Path.Combine(folder, source + ".txt"), lines);
    }

    public void Dispose()
    {
        caller.CloseLog();
        Directory.Delete(folder, true);
    }

    [Fact]
    public void DiagnosticReportsEveryStep()
    {
        string info = "";
        Assert.True(caller.Call1CDiagnostic(connection, ref info));
        Assert.Contains("Enterprise 1C connection made", info);
        Assert.Contains("Testing Query result was successful - query returned 2", info);
    }

    [Fact]
    public void CompaniesAreListed()
    {
        Assert.True(caller.Call1CCompanies(connection));
        Assert.Equal(2, caller.CompanyCount);
        Assert.Equal("АО Василёк", caller.Companies(1));
    }

    [Fact]
    public void SubcontoRowsHaveFourFieldsWithBlankAsSpace()
    {
        Assert.True(caller.Call1CCompanySub(connection));
        Assert.Equal(2, caller.SubCount);
        Assert.Equal("51;Расчетные счета;Банковские счета;1;", caller.Sub(0));
        Assert.Equal("90.01;Выручка; ;2;", caller.Sub(1));
    }

    [Fact]
    public void TrialBalanceRowsAreTheCompanysInFixedWidths()
    {
        Assert.True(caller.Call1CTLB(connection, "ООО Ромашка", From, To));
        Assert.Equal(2, caller.TLBCount);
        string row = caller.TLB(0);
        // 184 is four fields padded to 40, 60, 40 and 40, each followed by a semicolon: 41 + 61 +
        // 41 + 41. Amounts use a comma as decimal separator, so 23456.78 reads 23456,78.
        Assert.Equal(184, row.Length);
        Assert.Equal("BELROREN51".PadRight(40) + ";" + new string('Я', 60) + ";" + "23456,78".PadRight(40) + ";" + "0".PadRight(40) + ";", row);
        Assert.StartsWith("60.01 ", caller.TLB(1));
        Assert.Contains(";1234567,5 ", caller.TLB(1));
    }

    [Fact]
    public void StatementRowsFollowTheAccountLists()
    {
        // Empty pieces are skipped and a quote in a code is doubled in the query text.
        Assert.True(caller.Call1CIncomeStatement(connection, "ООО Ромашка", "\x12" + "90.01\x12\x12", "44\x12", "6\"2", From, To));
        Assert.Equal(3, caller.StatementCount);
        string row = caller.Statement(0);
        // 235 is 51 + 41 + 61 + 41 + 41. The code is padded to 50, the account to 40, the name to
        // 60 and each amount to 40, each followed by a semicolon.
        Assert.Equal(235, row.Length);
        Assert.Equal("PNL-90.01-62.01-00012".PadRight(50) + ";" + "90.01".PadRight(40) + ";" + "Товары".PadRight(60) + ";"
                     + "0".PadRight(40) + ";" + "50000,00".PadRight(40) + ";", row);
        Assert.StartsWith("PNL-44".PadRight(50) + ";BELROREN44 ", caller.Statement(1));
        Assert.Contains(";6\"2 ", caller.Statement(2));
        Assert.Contains(";1,5 ", caller.Statement(2));
    }

    [Fact]
    public void IndexOutOfRangeGivesEmptyString()
    {
        // Before any call the lists are empty, so even index 0 gives an empty string.
        Assert.Equal("", caller.Companies(0));
        Assert.True(caller.Call1CCompanies(connection));
        Assert.True(caller.Call1CCompanySub(connection));
        Assert.True(caller.Call1CTLB(connection, "ООО Ромашка", From, To));
        Assert.True(caller.Call1CIncomeStatement(connection, "ООО Ромашка", "44", "", "", From, To));
        Assert.Equal("", caller.Companies(-1));
        Assert.Equal("", caller.Companies(2));
        Assert.Equal("", caller.Sub(2));
        Assert.Equal("", caller.TLB(2));
        Assert.Equal("", caller.Statement(caller.StatementCount));
    }

    [Fact]
    public void MissingInfobaseFailsAndClearsCounts()
    {
        Assert.True(caller.Call1CCompanies(connection));
        Assert.True(caller.Call1CCompanySub(connection));
        Assert.True(caller.Call1CTLB(connection, "ООО Ромашка", From, To));
        Assert.True(caller.Call1CIncomeStatement(connection, "ООО Ромашка", "44", "", "", From, To));
        string missing = "File=\"" + folder + "-missing\"";

        // Each call has loaded data before this point, yet after these failures all four counts
        // read zero.
        Assert.False(caller.Call1CCompanies(missing));
        Assert.False(caller.Call1CCompanySub(missing));
        Assert.False(caller.Call1CTLB(missing, "ООО Ромашка", From, To));
        Assert.False(caller.Call1CIncomeStatement(missing, "ООО Ромашка", "44", "", "", From, To));
        Assert.Equal(0, caller.CompanyCount);
        Assert.Equal(0, caller.SubCount);
        Assert.Equal(0, caller.TLBCount);
        Assert.Equal(0, caller.StatementCount);
        Assert.Equal("", caller.Companies(0));

        string info = "";
        Assert.False(caller.Call1CDiagnostic(missing, ref info));
        // TrimEnd drops the trailing line break, so the last element of the split is the last line
        // written rather than an empty one.
        string[] lines = info.TrimEnd().Split(Environment.NewLine);
        Assert.StartsWith("Enterprise 1C Com Object - connection COM Failure", lines[lines.Length - 1]);
    }

    [Fact]
    public void CloseLogReleasesTheLog()
    {
        // The log sits at one fixed path in the temp folder, shared by every test, so the check
        // uses Contains rather than comparing the whole text.
        string log = Path.Combine(Path.GetTempPath(), "CWLogging.log");
        Assert.True(caller.Call1CCompanies(connection));
        Assert.Contains("[1C] 3: Query returned 2 entries", File.ReadAllText(log));
        caller.CloseLog();
        // The length is taken after CloseLog, and a further call on the caller must leave the file
        // the same size.
        long length = new FileInfo(log).Length;
        caller.Companies(0);
        Assert.Equal(length, new FileInfo(log).Length);
    }
}
