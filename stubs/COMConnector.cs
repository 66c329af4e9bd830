// Stand-in for the 1C:Enterprise COM connector (ProgID V83.COMConnector), which is not to be had
// here. It opens a file infobase given as File="<folder>" and answers a query from the text file
// <folder>/<source>.txt, where <source> is the name after the query's first ИЗ: one row a line,
// columns split by tab, a column that reads as an invariant decimal handed out as a decimal.
// With a Company parameter the first column is the company: only its rows, without that column.
// Conditions Счет.Код = "X" keep the rows whose second column is one of those codes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Stubs
{
    [ProgId("V83.COMConnector")]
    public class COMConnector
    {
        public Connection Connect(string connection)
        {
            Match m = Regex.Match(connection, "File\\s*=\\s*\"([^\"]*)\"", RegexOptions.IgnoreCase);
            if (!m.Success || !Directory.Exists(m.Groups[1].Value))
                throw new COMException("Infobase not found: " + connection);
            return new Connection(m.Groups[1].Value);
        }
    }

    public class Connection
    {
        private readonly string mFolder;

        public Connection(string folder)
        {
            mFolder = folder;
        }

        public Query NewObject(string name)
        {
            if (name != "Query")
                throw new COMException("Unknown type: " + name);
            return new Query(mFolder);
        }
    }

    public class Query
    {
        private readonly string mFolder;
        private readonly Dictionary<string, object> mParameters = new Dictionary<string, object>();

        public Query(string folder)
        {
            mFolder = folder;
        }

        public string Text { get; set; }

        public void SetParameter(string name, object value)
        {
            mParameters[name] = value;
        }

        public QueryResult Execute()
        {
            Match source = Regex.Match(Text ?? "", "(?<!\\w)ИЗ\\s+([^\\s(]+)");
            string file = Path.Combine(mFolder, source.Groups[1].Value + ".txt");
            if (!source.Success || !File.Exists(file))
                throw new COMException("No data for the query source " + source.Groups[1].Value);

            List<string> codes = Regex.Matches(Text, "Счет\\.Код = \"((?:[^\"]|\"\")*)\"")
                .Select(c => c.Groups[1].Value.Replace("\"\"", "\"")).ToList();
            object company;
            bool byCompany = mParameters.TryGetValue("Company", out company);

            List<object[]> rows = new List<object[]>();
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Length == 0)
                    continue;
                string[] columns = line.Split('\t');
                if (byCompany)
                {
                    if (columns[0] != company.ToString())
                        continue;
                    columns = columns.Skip(1).ToArray();
                }
                if (codes.Count > 0 && !codes.Contains(columns[1]))
                    continue;
                rows.Add(columns.Select(Value).ToArray());
            }
            return new QueryResult(rows);
        }

        private static object Value(string column)
        {
            decimal d;
            if (decimal.TryParse(column, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                                 CultureInfo.InvariantCulture, out d)
                && d.ToString(CultureInfo.InvariantCulture) == column)
                return d;
            return column;
        }
    }

    public class QueryResult
    {
        private readonly List<object[]> mRows;

        public QueryResult(List<object[]> rows)
        {
            mRows = rows;
        }

        public ValueTable Unload()
        {
            return new ValueTable(mRows);
        }
    }

    public class ValueTable
    {
        private readonly List<object[]> mRows;

        public ValueTable(List<object[]> rows)
        {
            mRows = rows;
        }

        public int Count()
        {
            return mRows.Count;
        }

        public ValueTableRow Get(int row)
        {
            return new ValueTableRow(mRows[row]);
        }
    }

    public class ValueTableRow
    {
        private readonly object[] mColumns;

        public ValueTableRow(object[] columns)
        {
            mColumns = columns;
        }

        public object Get(int column)
        {
            return mColumns[column];
        }
    }
}
