/*
 * Pulls accounting data out of a 1C database through its COM connector and hands it back one
 * delimited text row at a time. The four query methods, Call1CCompanySub, Call1CCompanies,
 * Call1CTLB and Call1CIncomeStatement, each follow the same steps. They find the installed
 * connector ProgID through Discovery1CVersion, connect and run one 1C query. They then unload the
 * result into a value table kept in a field and record its row count, returning false on any
 * exception instead of throwing. The matching accessor (Sub, Companies, TLB, Statement) is then
 * called with indexes from 0 to that count minus one, so it yields only empty strings until its
 * query method has succeeded. Call1CDiagnostic repeats the connection steps one at a time and
 * reports each outcome as text.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;

namespace _1CInterface
{
    /// <summary>
    /// Interface caller with extensions for 1C manipulation
    /// </summary>
    public class c1CInterfaceCaller
    {
        /// <summary>
        /// Primary logging subsystem
        /// </summary>
        SyvoFen.CWLogging log = new SyvoFen.CWLogging();

        /// <summary>
        /// These counts are set after a successful query. A failed call clears the matching
        /// result table and sets its count back to 0.
        /// </summary>
        Int32 TLBReturn = 0;
        Int32 StatementReturn = 0;
        Int32 CompReturn = 0;
        Int32 SubReturn = 0;

        /// <summary>
        /// Value tables unloaded from 1C query results, reached late-bound through dynamic; each
        /// cell is read with Get(row).Get(column). Each stays null until its Call1C method
        /// succeeds. The accessors touch a table only when the index is below the matching count,
        /// and that count is 0 whenever the table is null.
        /// </summary>
        dynamic resTLB;
        dynamic resStatement;
        dynamic resCompanies;
        dynamic resComanySub;

        /// <summary>
        /// Destructor
        /// </summary>
        ~c1CInterfaceCaller()
        {
            // Drops the references to the four result tables and forces a collection when this
            // object is finalized. The log is not closed here; CloseLog does that.
            resTLB = null;
            resStatement = null;
            resCompanies = null;
            resComanySub = null;
            GC.Collect();
        }


        /// <summary>
        /// Closes the log - ensures after the run through called by console application that the log file is released in time
        /// </summary>
        public void CloseLog()
        {
            // Hands the log to FinalWrite; call it after the last query and accessor call, since
            // every method of this class writes through the same log object.
            log.FinalWrite();
        }

        /// <summary>
        /// Returns the number of elements in the query performed by Call1CTLB.
        /// </summary>
        public Int32 TLBCount
        {
            get { return TLBReturn; }
        }

        /// <summary>
        /// Returns the number of elements in the query performed by Call1CIncomeStatement.
        /// </summary>
        public Int32 StatementCount
        {
            get { return StatementReturn; }
        }

        /// <summary>
        /// Returns the number of elements in the query performed by Call1CCompanies.
        /// </summary>
        public Int32 CompanyCount
        {
            get { return CompReturn; }
        }

        /// <summary>
        /// Returns the number of subconto elements in the query performed by Call1CCompanySub.
        /// </summary>
        public Int32 SubCount
        {
            get { return SubReturn; }
        }


        /// <summary>
        /// Companies, returns 1 string, the name
        /// </summary>
        /// <param name="count">Indexed Position in Query Results</param>
        /// <returns>The company name</returns>
        public string Companies(Int32 count)
        {
            string ret = "";
            // Indexes outside 0 to CompanyCount minus one, including every index before
            // Call1CCompanies has succeeded, skip the read and return an empty string.
            if (count >= 0 && count < CompReturn)
            {
                if (log.LogActive)
                {
                    string s = String.Format("Extracting record {0} of {1} records [Companies]", count + 1, CompReturn);
                    log.WriteLog("1C", 3, s);
                }

                // Column 0 is the only column the companies query selects, the organisation name.
                ret = resCompanies.Get(count).Get(0).ToString();

            }
            // The returned value is logged even when it is the empty string from an out-of-range
            // index.
            if (log.LogActive)
            {
                log.WriteLog("1C", 3, ret);
            }
            return ret;
        }

        /// <summary>
        /// Subconto List of 1C
        /// </summary>
        /// <param name="count">Indexed Position in Query Results</param>
        /// <returns>4 fields in the query order, each followed by a semicolon - 0 = Account code, 1 = Account name, 2 = Subconto kind, 3 = Line number.</returns>
        public string Sub(Int32 count)
        {
            StringBuilder ret = new StringBuilder();

            // Out-of-range indexes yield an empty string; in range the result always has four
            // semicolon-terminated fields.
            if (count >= 0 && count < SubReturn)
            {
                if (log.LogActive)
                {
                    string s = String.Format("Extracting record {0} of {1} records [Subconto list accounts]", count + 1, SubReturn);
                    log.WriteLog("1C", 3, s);
                }

                String temp = resComanySub.Get(count).Get(0).ToString();
                if (temp.Length > 0)
                    ret.Append(temp).Append(";");
                else
                    ret.Append(" ").Append(";");

                temp = resComanySub.Get(count).Get(1).ToString();
                if (temp.Length > 0)
                    ret.Append(temp).Append(";");
                else
                    ret.Append(" ").Append(";");

                temp = resComanySub.Get(count).Get(2).ToString();
                if (temp.Length > 0)
                    ret.Append(temp).Append(";");
                else
                    ret.Append(" ").Append(";");

                temp = resComanySub.Get(count).Get(3).ToString();
                if (temp.Length > 0)
                    ret.Append(temp).Append(";");
                else
                    ret.Append(" ").Append(";");
            }

            if (log.LogActive)
            {
                log.WriteLog("1C", 3, ret.ToString());
            }
            return ret.ToString();
        }

        /// <summary>
        /// Subroutine for 1C trial balance accounts
        /// </summary>
        /// <param name="AccountID">Account code</param>
        /// <returns>The account code, prefixed when shorter than 3 characters</returns>
        private string Check1CAccount(string AccountID)
        {
            string ret = "";

            if (AccountID.Length < 3)
            {
                // Account codes shorter than 3 characters get a fixed prefix, so "51" becomes
                // "BELROREN51". Codes of 3 or more characters pass through unchanged. A null
                // AccountID would throw here.
                ret = "BELROREN" + AccountID;
            }
            else
            {
                ret = AccountID;
            }

            return ret;
        }

        /// <summary>
        /// Trial Balance retrieval from 1C
        /// </summary>
        /// <param name="count">Indexed Position in Query Results</param>
        /// <returns>4 fields, each followed by a semicolon - AccountID[40], Description[60], Debit[40], Credit[40]</returns>
        public string TLB(Int32 count)
        {
            StringBuilder ret = new StringBuilder();

            // Out-of-range rows give an empty string. In range the row is fixed width: 40+60+40+40
            // characters plus four semicolons, 184 characters in all.
            if (count >= 0 && count < TLBReturn)
            {
                
                if (log.LogActive)
                {
                    string s = String.Format("Extracting record {0} of {1} records [TLB]", count+1, TLBReturn);
                    log.WriteLog("1C", 3, s);
                }

                // Column 0 is the account code, passed through Check1CAccount so that codes under
                // 3 characters get their prefix before padding.
                string temp = Check1CAccount(resTLB.Get(count).Get(0).ToString());
                // PadRight then Substring forces exactly 40 characters: shorter text is padded
                // with spaces and longer text is cut, so "BELROREN51" becomes that text plus 30
                // spaces.
                ret.Append(temp.PadRight(40).Substring(0, 40)).Append(";");
                temp = resTLB.Get(count).Get(1).ToString();
                ret.Append(temp.PadRight(60).Substring(0, 60)).Append(";");
                // The debit and credit columns are formatted with the ru-RU culture held in
                // Russian, so a numeric value uses a comma as decimal separator, for example
                // 1234.5 as "1234,5".
                temp = resTLB.Get(count).Get(2).ToString(Russian);
                ret.Append(temp.PadRight(40).Substring(0, 40)).Append(";");
                temp = resTLB.Get(count).Get(3).ToString(Russian);
                ret.Append(temp.PadRight(40).Substring(0, 40)).Append(";");
            }
            if (log.LogActive)
            {
                log.WriteLog("1C", 3, ret.ToString());
            }
            return ret.ToString();
        }

        /// <summary>
        /// Income Statement retrieval from 1C
        /// </summary>
        /// <param name="count">Indexed Position in Query Results</param>
        /// <returns>5 fields, each followed by a semicolon - GeneratedID[50], AccountID[40], SubcontoName[60], Debit[40], Credit[40]</returns>
        public string Statement(Int32 count)
        {
            StringBuilder ret = new StringBuilder();

            // Uses the same fixed-width scheme as TLB with a 50-character GeneratedID first:
            // 50+40+60+40+40 characters plus five semicolons, 235 in all.
            if (count >= 0 && count < StatementReturn)
            {

                if (log.LogActive)
                {
                    string s = String.Format("Extracting record {0} of {1} records [Income Statement]", count+1, StatementReturn);
                    log.WriteLog("1C", 3, s);
                }

                string temp = resStatement.Get(count).Get(0).ToString();
                ret.Append(temp.PadRight(50).Substring(0, 50)).Append(";");

                // Column 1 is AccountID and gets the same short-code prefix as the trial balance.
                temp = Check1CAccount(resStatement.Get(count).Get(1).ToString());
                ret.Append(temp.PadRight(40).Substring(0, 40)).Append(";");
                temp = resStatement.Get(count).Get(2).ToString();
                ret.Append(temp.PadRight(60).Substring(0, 60)).Append(";");
                // Columns 4 and 5 are DrAmount and CrAmount. Column 3, SubcontoID, is selected by
                // the query with the same expression as SubcontoName and is not written out.
                temp = resStatement.Get(count).Get(4).ToString(Russian);
                ret.Append(temp.PadRight(40).Substring(0, 40)).Append(";");

                temp = resStatement.Get(count).Get(5).ToString(Russian);
                ret.Append(temp.PadRight(40).Substring(0, 40)).Append(";");
            }
            if (log.LogActive)
            {
                log.WriteLog("1C", 3, ret.ToString());
            }
            return ret.ToString();
        }



        /// <summary>
        /// Retrieves the list of accounts with their subconto kinds from the 1C Database
        /// </summary>
        /// <param name="connection">1C Connection String</param>
        /// <returns>true when the query ran</returns>
        public bool Call1CCompanySub(string connection)
        {
            try
            {
                // Clearing the table and count first means a failed call leaves SubCount at 0 and
                // Sub returning empty strings, rather than the rows of an earlier run.
                resComanySub = null;
                SubReturn = 0;
                GC.Collect();
                Type t = null;
                String COMName = "";
                // When no connector ProgID resolves, t stays null and the method returns false
                // without creating any COM object.
                if (Discovery1CVersion(ref COMName))
                {
                    t = GetTypeFromProgID(COMName);
                }
                if (t == null)
                {
                    return false;
                }
                // Creates the COM connector, opens the infobase named by the connection string and
                // asks it for a new Query object; a COMException from any of these lands in the
                // first catch below.
                dynamic Diag1CObject = Activator.CreateInstance(t);
                dynamic COMConn = Diag1CObject.Connect(connection);
                dynamic tmpQry = COMConn.NewObject("Query");

                // 1C query language: selects account code, account name, subconto kind
                // presentation and line number from the subconto kinds table of the chart of
                // accounts. That table is left-joined to the chart on its reference, giving one
                // row per account and subconto kind, ordered by account code.
                tmpQry.Text = @"ВЫБРАТЬ
   Хозрасчетный.Код, Хозрасчетный.Наименование, ХозрасчетныйВидыСубконто.ВидСубконто.Представление, ХозрасчетныйВидыСубконто.НомерСтроки

ИЗ
   ПланСчетов.Хозрасчетный.ВидыСубконто КАК ХозрасчетныйВидыСубконто ЛЕВОЕ СОЕДИНЕНИЕ ПланСчетов.Хозрасчетный КАК Хозрасчетный ПО ХозрасчетныйВидыСубконто.Ссылка = Хозрасчетный.Ссылка
УПОРЯДОЧИТЬ ПО Хозрасчетный.Код
";

                // The query text is logged through WriteLog without the LogActive check that the
                // other log calls use.
                log.WriteLog("1C", 3, tmpQry.Text.ToString());

                // Execute runs the query and Unload turns the result into a value table. The table
                // stays in resComanySub after the COM references below are dropped.
                resComanySub = tmpQry.Execute().Unload();
                Diag1CObject = null;
                tmpQry = null;
                COMConn = null;
                t = null;
                // The count is taken only after the table is stored, so an exception before this
                // point leaves SubReturn at 0.
                SubReturn = resComanySub.Count();
                if (log.LogActive)
                {
                    String msg = String.Format("Query returned {0} entries", SubReturn);
                    log.WriteLog("1C", 3, msg);
                }
                GC.Collect();
                return true;
            }
            catch (COMException COMe)
            {
                // Only COM failures are logged; a NullReferenceException or any other exception
                // returns false silently, with the table and count left cleared.
                if (log.LogActive)
                {
                    string s = String.Format("1C Connection Problem {0}", COMe.Message);
                    log.WriteLog("1C", 3, s);
                }
                return false;
            }
            catch (NullReferenceException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieves a list of the Companies in the 1C Database
        /// </summary>
        /// <param name="connection">1C Connection String</param>
        /// <returns>true when the query ran</returns>
        public bool Call1CCompanies(string connection)
        {
            try
            {
                // Runs the same sequence as Call1CCompanySub, storing into resCompanies and
                // CompReturn for the Companies accessor.
                resCompanies = null;
                CompReturn = 0;
                GC.Collect();
                Type t = null;
                String COMName = "";
                if (Discovery1CVersion(ref COMName))
                {
                    t = GetTypeFromProgID(COMName);
                }
                if (t == null)
                {
                    return false;
                }
                dynamic Diag1CObject = Activator.CreateInstance(t);
                dynamic COMConn = Diag1CObject.Connect(connection);
                dynamic tmpQry = COMConn.NewObject("Query");


                // Selects the name of every entry in the organisations catalog, one column per
                // row; Companies reads it as column 0.
                tmpQry.Text = @"ВЫБРАТЬ
   Организации.Наименование

ИЗ
   Справочник.Организации КАК Организации
";
                log.WriteLog("1C", 3, tmpQry.Text.ToString());

                resCompanies = tmpQry.Execute().Unload();
                Diag1CObject = null;
                tmpQry = null;
                COMConn = null;
                t = null;
                CompReturn = resCompanies.Count();
                if (log.LogActive)
                {
                    String msg = String.Format("Query returned {0} entries", CompReturn);
                    log.WriteLog("1C", 3, msg);
                }
                GC.Collect();
                return true;
            }
            catch (COMException COMe)
            {
                if (log.LogActive)
                {
                    string s = String.Format("1C Connection Problem {0}", COMe.Message);
                    log.WriteLog("1C", 3, s);
                }
                return false;
            }
            catch (NullReferenceException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieves Trial Balance Data
        /// </summary>
        /// <param name="connection">1C Connection String</param>
        /// <param name="Company">1C Company</param>
        /// <param name="dtBegin">Begin Date</param>
        /// <param name="dtEnd">End Date</param>
        /// <returns>true when the trial balances for the company in the date range were retrieved</returns>
        public bool Call1CTLB(string connection, string Company, DateTime dtBegin, DateTime dtEnd)
        {
            try
            {
                // Runs the same connect-and-query sequence as the other Call1C methods, storing
                // into resTLB and TLBReturn for the TLB accessor.
                resTLB = null;
                TLBReturn = 0;
                GC.Collect();
                Type t = null;
                String COMName = "";
                if (Discovery1CVersion(ref COMName))
                {
                    t = GetTypeFromProgID(COMName);
                }
                if (t == null)
                {
                    return false;
                }
                dynamic Diag1CObject = Activator.CreateInstance(t);
                dynamic COMConn = Diag1CObject.Connect(connection);
                dynamic tmpQry = COMConn.NewObject("Query");

                // Reads closing debit and credit balances per account from the
                // balance-and-turnovers virtual table of the accounting register. The period runs
                // from &DateBeg to &DateEnd, rows are filtered to the organisation whose name
                // equals &Company, and off-balance accounts are excluded. Rows are ordered by
                // account code, and the four selected columns are the ones TLB reads as 0 to 3.
                tmpQry.Text = "ВЫБРАТЬ Счет.Код, Account.Description, СуммаКонечныйОстатокДт, СуммаКонечныйОстатокКт " +
                    "ИЗ AccountingRegister.Хозрасчетный.BalanceAndTurnovers(&DateBeg, &DateEnd,,,,,Организация.Наименование = &Company) WHERE Not Account.Offbalance " +
                    "ORDER BY Счет.Code";

                // Company and the dates go in as query parameters rather than being spliced into
                // the text, so a name containing quotes needs no escaping here.
                tmpQry.SetParameter("Company", Company);
                tmpQry.SetParameter("DateBeg", dtBegin);
                tmpQry.SetParameter("DateEnd", dtEnd);

                log.WriteLog("1C", 3, tmpQry.Text.ToString());

                if (log.LogActive)
                {
                    string s = String.Format("&DateBeg = {0} : {1} ; &DateEnd = {2} : {3} ; &Company = {4}",
                                                dtBegin.ToShortDateString(), dtBegin.ToShortTimeString(),
                                                dtEnd.ToShortDateString(), dtEnd.ToShortTimeString(), Company);
                    log.WriteLog("1C", 3, s);
                }
                // Returns true for an empty result as well; in that case TLBCount is 0 and TLB
                // returns empty strings.
                resTLB = tmpQry.Execute().Unload();
                Diag1CObject = null;
                tmpQry = null;
                COMConn = null;
                t = null;
                TLBReturn = resTLB.Count();
                if (log.LogActive)
                {
                    String msg = String.Format("Query returned {0} entries", TLBReturn);
                    log.WriteLog("1C", 3, msg);
                }
                GC.Collect();
                return true;
            }
            catch (COMException COMe)
            {
                if (log.LogActive)
                {
                    string s = String.Format("1C Connection Problem {0}", COMe.Message);
                    log.WriteLog("1C", 3, s);
                }
                return false;
            }
            catch (NullReferenceException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Retrieves Income Statement Data
        /// </summary>
        /// <param name="connection">1C Connection String</param>
        /// <param name="Company">1C Company</param>
        /// <param name="dtBegin">Begin Date</param>
        /// <param name="dtEnd">End Date</param>
        /// <returns>true when the query ran</returns>
        public bool Call1CIncomeStatement(string connection, string Company, string Sub1, string Sub2, string Sub3, 
                        DateTime dtBegin, DateTime dtEnd)
        {
            try
            {
                // The previous result is cleared before any parsing. A null Sub1, Sub2 or Sub3
                // then throws a NullReferenceException at Split, which is caught and returns false
                // with StatementCount at 0.
                resStatement = null;
                StatementReturn = 0;
                GC.Collect();
                Type t = null;
                String COMName = "";
                StringBuilder selAcc = new StringBuilder();
                StringBuilder selAcc2 = new StringBuilder();
                StringBuilder selAcc3 = new StringBuilder();
                // Sub1, Sub2 and Sub3 are lists of account codes separated by the '\x12' control
                // character. Empty entries, such as those from doubled or trailing separators, are
                // skipped below.
                char[] delimiters = { '\x12' };
                string[] parse = Sub1.Split(delimiters);

                if (Discovery1CVersion(ref COMName))
                {
                    t = GetTypeFromProgID(COMName);
                }
                if (t == null)
                {
                    return false;
                }

                // Each code becomes one equality test on the account code, with any double quote
                // doubled so the 1C string literal stays closed, followed by an OR keyword. Codes
                // "90.01" and "91" give two tests joined by a single OR once the tail is trimmed.
                foreach (string part in parse)
                {
                    if (part.Length > 0)
                    {
                        selAcc.Append("Счет.Код = \"" + part.Replace("\"", "\"\"") + "\" " + "ИЛИ" + " ");
                    }
                }

                // Removing the last 4 characters strips the final "ИЛИ " and leaves only the space
                // after the last closing quote.
                if (selAcc.Length > 4)
                {
                    selAcc.Remove(selAcc.Length - 4, 4);
                }

                parse = Sub2.Split(delimiters);
                foreach (string part in parse)
                {
                    if (part.Length > 0)
                    {
                        selAcc2.Append("Счет.Код = \"" + part.Replace("\"", "\"\"") + "\" " + "ИЛИ" + " ");
                    }
                }
                if (selAcc2.Length > 4)
                {
                    selAcc2.Remove(selAcc2.Length - 4, 4);
                }

                parse = Sub3.Split(delimiters);
                foreach (string part in parse)
                {
                    if (part.Length > 0)
                    {
                        selAcc3.Append("Счет.Код = \"" + part.Replace("\"", "\"\"") + "\" " + "ИЛИ" + " ");
                    }
                }
                if (selAcc3.Length > 4)
                {
                    selAcc3.Remove(selAcc3.Length - 4, 4);
                }

                // An empty list becomes a test against the empty code, so that branch of the query
                // still gets a complete condition.
                if (selAcc.Length == 0)
                {
                    selAcc.Append("Счет.Код = \"\"");
                }

                if (selAcc2.Length == 0)
                {
                    selAcc2.Append("Счет.Код = \"\"");
                }

                if (selAcc3.Length == 0)
                {
                    selAcc3.Append("Счет.Код = \"\"");
                }

                // The COM objects are created only after all three conditions are built, so
                // malformed input fails before any connection is opened.
                dynamic Diag1CObject = Activator.CreateInstance(t);
                dynamic COMConn = Diag1CObject.Connect(connection);
                dynamic tmpQry = COMConn.NewObject("Query");

                // The query has three UNION ALL branches over the turnovers virtual table of the
                // accounting register. Each branch filters by the account condition built from
                // Sub1, Sub2 or Sub3 in turn, and by organisation name, and reports Субконто1,
                // Субконто2 or Субконто3 respectively. GeneratedID joins "PNL-", the account code,
                // the corresponding account code and the subconto code cast to a 20-character
                // string. A missing subconto code becomes empty, giving for example
                // "PNL-90.01-62-". The whole union is ordered by AccountID.
                tmpQry.Text = @"ВЫБРАТЬ
   ""PNL-"" + ХозрасчетныйОбороты.Счет.Код + ""-"" +ХозрасчетныйОбороты.КорСчет.Код+ ""-"" + (ВЫРАЗИТЬ(ЕСТЬNULL(ХозрасчетныйОбороты.Субконто1.Код, """") КАК СТРОКА(20))) КАК GeneratedID,
   ХозрасчетныйОбороты.Счет.Код КАК AccountID, ПРЕДСТАВЛЕНИЕ(ХозрасчетныйОбороты.Субконто1) КАК SubcontoName,
   ПРЕДСТАВЛЕНИЕ(ХозрасчетныйОбороты.Субконто1) КАК SubcontoID, ХозрасчетныйОбороты.СуммаОборотДт КАК DrAmount, ХозрасчетныйОбороты.СуммаОборотКт КАК CrAmount
ИЗ
   РегистрБухгалтерии.Хозрасчетный.Обороты(&DateBeg, &DateEnd, Период, " + selAcc.ToString() + @" , , Организация.Наименование = &Company, , ) КАК ХозрасчетныйОбороты
ОБЪЕДИНИТЬ ВСЕ
ВЫБРАТЬ
   ""PNL-"" + ХозрасчетныйОбороты.Счет.Код + ""-"" +ХозрасчетныйОбороты.КорСчет.Код+ ""-"" + (ВЫРАЗИТЬ(ЕСТЬNULL(ХозрасчетныйОбороты.Субконто2.Код, """") КАК СТРОКА(20))) КАК GeneratedID,
   ХозрасчетныйОбороты.Счет.Код КАК AccountID, ПРЕДСТАВЛЕНИЕ(ХозрасчетныйОбороты.Субконто2) КАК SubcontoName,
   ПРЕДСТАВЛЕНИЕ(ХозрасчетныйОбороты.Субконто2) КАК SubcontoID, ХозрасчетныйОбороты.СуммаОборотДт КАК DrAmount, ХозрасчетныйОбороты.СуммаОборотКт КАК CrAmount
ИЗ
   РегистрБухгалтерии.Хозрасчетный.Обороты(&DateBeg, &DateEnd, Период, " + selAcc2.ToString() + @" , , Организация.Наименование = &Company, , ) КАК ХозрасчетныйОбороты
ОБЪЕДИНИТЬ ВСЕ
ВЫБРАТЬ
   ""PNL-"" + ХозрасчетныйОбороты.Счет.Код + ""-"" +ХозрасчетныйОбороты.КорСчет.Код+ ""-"" + (ВЫРАЗИТЬ(ЕСТЬNULL(ХозрасчетныйОбороты.Субконто3.Код, """") КАК СТРОКА(20))) КАК GeneratedID,
   ХозрасчетныйОбороты.Счет.Код КАК AccountID, ПРЕДСТАВЛЕНИЕ(ХозрасчетныйОбороты.Субконто3) КАК SubcontoName,
   ПРЕДСТАВЛЕНИЕ(ХозрасчетныйОбороты.Субконто3) КАК SubcontoID, ХозрасчетныйОбороты.СуммаОборотДт КАК DrAmount, ХозрасчетныйОбороты.СуммаОборотКт КАК CrAmount
ИЗ
   РегистрБухгалтерии.Хозрасчетный.Обороты(&DateBeg, &DateEnd, Период, " + selAcc3.ToString() + @" , , Организация.Наименование = &Company, , ) КАК ХозрасчетныйОбороты 
УПОРЯДОЧИТЬ ПО
   AccountID";

                // Company and the period are bound once and used by all three branches; only the
                // account codes are spliced into the text.
                tmpQry.SetParameter("Company", Company);
                tmpQry.SetParameter("DateBeg", dtBegin);
                tmpQry.SetParameter("DateEnd", dtEnd);

                log.WriteLog("1C", 3, tmpQry.Text.ToString());

                if (log.LogActive)
                {
                    string s = String.Format("&DateBeg = {0} : {1} ; &DateEnd = {2} : {3} ; &Company = {4}",
                                                dtBegin.ToShortDateString(), dtBegin.ToShortTimeString(),
                                                dtEnd.ToShortDateString(), dtEnd.ToShortTimeString(), Company);
                    log.WriteLog("1C", 3, s);
                }
                // The unloaded table has six columns in this order: GeneratedID, AccountID,
                // SubcontoName, SubcontoID, DrAmount and CrAmount. That order is why Statement
                // reads indexes 0, 1, 2, 4 and 5.
                resStatement = tmpQry.Execute().Unload();
                Diag1CObject = null;
                tmpQry = null;
                COMConn = null;
                t = null;
                StatementReturn = resStatement.Count();
                if (log.LogActive)
                {
                    String msg = String.Format("Query returned {0} entries", StatementReturn);
                    log.WriteLog("1C", 3, msg);
                }
                GC.Collect();
                return true;
            }
            catch (COMException COMe)
            {
                if (log.LogActive)
                {
                    string s = String.Format("1C Connection Problem {0}", COMe.Message);
                    log.WriteLog("1C", 3, s);
                }
                return false;
            }
            catch (NullReferenceException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks each step of the 1C connection and reports the outcome
        /// </summary>
        /// <param name="connection">1C Connection String</param>
        /// <param name="Info">Receives the step by step report</param>
        /// <returns>true when every step succeeded</returns>
        public bool Call1CDiagnostic(string connection, ref string Info)
        {
            // Runs the same steps as the Call1C methods one at a time, appending one line per step
            // to sb and stopping at the first failure. On each return Info receives the lines
            // gathered so far, so the last line names the step that failed.
            Type t;
            StringBuilder sb = new StringBuilder();
            String msg;
            String COMName = "";
            bool Error = false;
            dynamic Diag1CObject = null, COMConn = null, query = null, result = null, table = null;
            if (Discovery1CVersion(ref COMName))
            {
                t = GetTypeFromProgID(COMName);
            }
            else
            {
                // Falls back to the V82 connector ProgID when discovery finds none, so a missing
                // connector shows up as a failed ProgID check on the first report line.
                t = GetTypeFromProgID("V82.COMConnector");
            }
            if (t == null)
            {
                msg = "Enterprise 1C COM Object Prog ID check fail";
                Error = true;
            }
            else
            {
                msg = "Enterprise 1C COM Object Prog ID check successfull";
            }
            sb.AppendLine(msg);
            if (Error)
            {
                Info = sb.ToString();
                return false;
            }

            // Each step catches only COMException; other exceptions propagate to the caller
            // without being added to Info.
            try
            {
                Diag1CObject = Activator.CreateInstance(t);
                if (Diag1CObject == null)
                {
                    msg = "Enterprise 1C COM Object Creation failed";
                    Error = true;
                }
                else
                {
                    msg = "Enterprise 1C COM Object Creation OK";
                }
            }
            catch (COMException COMe)
            {
                msg = string.Format("Enterprise 1C Com Object - not creates due to {0}", COMe.Message);
                Error = true;
            }
            sb.AppendLine(msg);
            if (Error)
            {
                Info = sb.ToString();
                return false;
            }

            try
            {
                COMConn = Diag1CObject.Connect(connection);
                if (COMConn == null)
                {
                    msg = "Enterprise 1C connection failure";
                    Error = true;
                }
                else
                {
                    msg = "Enterprise 1C connection made";
                }
            }
            catch (COMException COMe)
            {
                msg = string.Format("Enterprise 1C Com Object - connection COM Failure {0}", COMe.Message);
                Error = true;
            }
            sb.AppendLine(msg);
            if (Error)
            {
                Info = sb.ToString();
                return false;
            }

            try
            {
                query = COMConn.NewObject("Query");
                if (query == null)
                {
                    msg = "Enterprise 1C query creation failure";
                    Error = true;
                }
                else
                {
                    msg = "Enterprise 1C query created successfully";
                }
            }
            catch (COMException COMe)
            {
                msg = string.Format("Enterprise 1C Com Object - query COM Failure {0}", COMe.Message);
                Error = true;
            }
            sb.AppendLine(msg);
            if (Error)
            {
                Info = sb.ToString();
                return false;
            }

            try
            {
                msg = "Setting Query text";
                sb.AppendLine(msg);
                // Uses the same query as Call1CCompanySub, so a successful diagnostic shows that
                // the subconto list query itself can run. The text is copied into the report.
                query.Text = @"ВЫБРАТЬ
   Хозрасчетный.Код, Хозрасчетный.Наименование, ХозрасчетныйВидыСубконто.ВидСубконто.Представление, ХозрасчетныйВидыСубконто.НомерСтроки

ИЗ
   ПланСчетов.Хозрасчетный.ВидыСубконто КАК ХозрасчетныйВидыСубконто ЛЕВОЕ СОЕДИНЕНИЕ ПланСчетов.Хозрасчетный КАК Хозрасчетный ПО ХозрасчетныйВидыСубконто.Ссылка = Хозрасчетный.Ссылка
УПОРЯДОЧИТЬ ПО Хозрасчетный.Код
";
                sb.AppendLine(query.Text.ToString());
                msg = "Query text set was successful";
            }
            catch (COMException COMe)
            {
                msg = string.Format("Enterprise 1C Com Object - set query COM Failure {0}", COMe.Message);
                Error = true;
            }
            sb.AppendLine(msg);
            if (Error)
            {
                Info = sb.ToString();
                return false;
            }

            try
            {
                msg = "Executing Query";
                sb.AppendLine(msg);
                result = query.Execute();
                msg = "Executing Query was successful";
            }
            catch (COMException COMe)
            {
                msg = string.Format("Enterprise 1C Com Object - query execute COM Failure {0}", COMe.Message);
                Error = true;
            }
            sb.AppendLine(msg);
            if (Error)
            {
                Info = sb.ToString();
                return false;
            }

            try
            {
                msg = "Unloading Query result";
                sb.AppendLine(msg);
                table = result.Unload();
                msg = "Unloading Query result was successful";
            }
            catch (COMException COMe)
            {
                msg = string.Format("Enterprise 1C Com Object - query result loading COM Failure {0}", COMe.Message);
                Error = true;
            }
            sb.AppendLine(msg);
            if (Error)
            {
                Info = sb.ToString();
                return false;
            }

            // Count on the unloaded table is the last check. Its value goes into the final report
            // line but is not kept, so a diagnostic leaves this object's counts and result tables
            // unchanged.
            try
            {
                msg = "Testing Query result";
                sb.AppendLine(msg);
                Int32 rows = table.Count();
                msg = string.Format("Testing Query result was successful - query returned {0}", rows);
            }
            catch (COMException COMe)
            {
                msg = string.Format("Enterprise 1C Com Object - query result loading COM Failure {0}", COMe.Message);
                Error = true;
            }
            sb.AppendLine(msg);
            if (Error)
            {
                Info = sb.ToString();
                return false;
            }


            Info = sb.ToString();
            return true;
        }

        /// <summary>
        /// Resolves a ProgID through the COM registry; where there is none, takes a loaded class
        /// whose ProgId attribute carries that ProgID, as COM registration would.
        /// </summary>
        private static Type GetTypeFromProgID(string progID)
        {
            // Type.GetTypeFromProgID returns null rather than throwing when the ProgID is not
            // registered, which lets the fallback below run.
            Type t = Type.GetTypeFromProgID(progID);
            if (t != null)
            {
                return t;
            }
            // The fallback scans every type in every loaded assembly. It returns the first class
            // whose ProgId attribute value equals progID exactly, or null when none matches.
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type c in a.GetTypes())
                {
                    ProgIdAttribute p = (ProgIdAttribute)Attribute.GetCustomAttribute(c, typeof(ProgIdAttribute));
                    if (c.IsClass && p != null && p.Value == progID)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the first connector ProgID of the form V&lt;number&gt;.COMConnector that resolves,
        /// writes it into COMName and returns true. COMName is left unchanged when none is found.
        /// </summary>
        private bool Discovery1CVersion(ref string COMName)
        {
            Type t;
            Int32 count = 0;
            Int32 Version = 82;
            String CNN = String.Format("V{0}.COMConnector", Version);
            t = GetTypeFromProgID(CNN);

            // The loop runs at most 10 times and its first pass retries V82, so ProgIDs V82
            // through V91 are tried. With only V83 registered, V82 fails twice, then V83 resolves
            // on the second pass and COMName becomes "V83.COMConnector".
            while (t == null && count < 10)
            {
                CNN = String.Format("V{0}.COMConnector", Version);
                t = GetTypeFromProgID(CNN);
                count++;
                Version++;
            }
            if (t != null)
            {
                // CNN still holds the ProgID that produced t, because Version is incremented only
                // after each lookup.
                COMName = CNN;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// ru-RU culture used by TLB and Statement for the amount columns. As a field initializer
        /// it is set at construction, even though it is declared after the methods.
        /// </summary>
        CultureInfo Russian = new CultureInfo("ru-RU");
    }
}
