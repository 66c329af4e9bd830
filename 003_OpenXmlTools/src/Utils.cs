using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.IO;

using DocumentFormat.OpenXml;

namespace OpenXmlTools
{
    [ComVisible(false)]
    public class CellIndex
    {
        public int Row { get; set; }
        public int Col { get; set; }

        public bool IsRowAbsolute { get; set; }
        public bool IsColAbsolute { get; set; }

        public CellIndex()
        {
            reset();
        }
        public void reset()
        {
            Row = 0;
            Col = 0;

            IsRowAbsolute = false;
            IsColAbsolute = false;
        }
    }

    /// <summary>
    /// Utils class: it contains useful general purpose functions to improve code manteinability
    /// </summary>
    [ComVisible(false)]
    public class Utils
    {
        #region debug
        private static TextWriter Logger = null;

        [Conditional("DEBUG")]
        public static void Log(string message)
        {
            if (Logger == null)
            {
                // Appends to excel.log in the user's Documents folder; opened lazily and kept open
                // until CloseLog.
                Logger = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\excel.log", true);
                Logger.WriteLine("Session Begin: --------------------------------------");
            }

            Logger.WriteLine(message);
        }

        [Conditional("DEBUG")]
        public static void Log(string[] messages, string group = "")
        {
            if (group.CompareTo("")==0)
                return;

            foreach (string msg in messages)
            {
            }

            if (group.CompareTo("") == 0)
                return;
        }

        [Conditional("DEBUG")]
        public static void CloseLog()
        {
            if (Logger != null)
            {
                Logger.WriteLine("Session End: --------------------------------------\n\n\n\n");
                Logger.Close();
                Logger = null;
            }
        }

        /// <summary>
        /// 
        /// The file is closed
        /// </summary>
        [Conditional("DEBUG")]
        public static void StreamToFile(Stream stream, string out_path)
        {
            using (var fileStream = File.Create(out_path))
            {
                var buffer = new byte[8 * 1024];
                int len;
                while ((len = stream.Read(buffer, 0, buffer.Length)) > 0)
                    fileStream.Write(buffer, 0, len);

                fileStream.Close();
            }

            // Rewinds the source, so the stream must be seekable.
            stream.Seek(0, SeekOrigin.Begin);
        }

        #endregion

        /// <summary>
        /// Copies the whole COM stream into memory. The size is cast to int, so the stream must be
        /// under 2 GB. The read starts at the COM stream's current position.
        /// </summary>
        public static System.IO.MemoryStream ConvertComStream(System.Runtime.InteropServices.ComTypes.IStream inStream)
        {
            System.Runtime.InteropServices.ComTypes.STATSTG fileProps;
            inStream.Stat(out fileProps, (int)System.Runtime.InteropServices.ComTypes.STATFLAG.STATFLAG_DEFAULT);
            var filesize = (int)fileProps.cbSize;

            var bytes = new byte[filesize];
            IntPtr bytesReadPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(typeof(int)));
            inStream.Read(bytes, filesize, bytesReadPtr);

            System.IO.MemoryStream outStream = new System.IO.MemoryStream();
            // Only the bytes actually read are copied, even if there are fewer than the reported
            // size.
            outStream.Write(bytes, 0, System.Runtime.InteropServices.Marshal.ReadInt32(bytesReadPtr));
            outStream.Seek(0, System.IO.SeekOrigin.Begin);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(bytesReadPtr);
            
            return outStream;
        }

        /// <summary>
        /// Checks whether a string contains a number or not.
        /// </summary>
        /// <param name="str">string to be checked</param>
        /// <returns>True if numeric false otherwise</returns>
        public static bool IsNumber(string str)
        {
            foreach (char c in str)
            {
                if (!char.IsNumber(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks whether a string contains letters only.
        /// </summary>
        /// <param name="str">string to be checked</param>
        /// <returns>True if it contains letters only, false otherwise</returns>
        public static bool IsAlpha(string str)
        {
            foreach (char c in str)
            {
                if (!char.IsLetter(c))
                {
                    return false;
                }
            }
            return true;
        }

        public static string removeDollarSigns(string reference)
        {
            return reference.Replace("$", "");
        }

        public static bool ReferenceToIndex(string reference, out int row, out int col)
        {
            row = col = 0;
            CellIndex cellIndex;
            if (ReferenceToIndex(reference, out cellIndex))
            {
                row = cellIndex.Row;
                col = cellIndex.Col;
                return true;
            }
            return false;
        }

        /// <summary>
        /// convert a string which represent a symbolic mapping 
        /// onto cell references. 
        /// for instance A1 means the cell at the first row and first column. see excel
        /// file format.
        /// </summary>
        /// <param name="reference">symbolic mapping of cell reference</param>
        /// <returns>true if the reference was converted, false otherwise</returns>
        public static bool ReferenceToIndex(string reference, out CellIndex cellIndex)
        {
            cellIndex = new CellIndex();

            /* index of the letter or digit to be converted */
            int index = 0;

            /* To avoid array out of bound */
            int length = reference.Length;
            int dollarCount = 0;
            try
            {
                foreach (char c in reference)
                {
                    if (c == '$')
                    {
                        dollarCount++;
                    }
                    // A '$' that is not the first character marks the start of the row part, as in
                    // A$1.
                    if (dollarCount == 2 || (c == '$' && index != 0) ||
                        (Char.IsNumber(c) && index < length))
                    {
                        string colLetters = reference.Substring(0, index);
                        string rowLetters = reference.Substring(index);

                        
                        if (colLetters.StartsWith("$"))
                        {
                            colLetters = colLetters.Substring(1);
                            cellIndex.IsColAbsolute = true;
                        }

                        if (rowLetters.StartsWith("$"))
                        {
                            rowLetters = rowLetters.Substring(1);
                            cellIndex.IsRowAbsolute = true;
                        }

                        cellIndex.Col = LetterToIndex(colLetters);
                        cellIndex.Row = Convert.ToInt32(rowLetters);

                        //return true when reference is converted
                        return true;
                    }
                    else
                    { 
                        index++;
                    }
		        }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Adjust row and column of a symbolic reference after a certain 
        /// movement in both directions.
        /// </summary>
        /// <param name="reference">a symbolic address</param>
        /// <param name="addrow">an integer representing the movement in the 
        /// X direction. can be either positive or negative</param>
        /// <param name="addcol">an integer representing the movement in the 
        /// Y direction. can be either positive or negative</param>
        /// <returns>a string which represents an offset mapping onto
        ///
        /// Reference has been adapted to consider absolute references, i.e. starting with the symbol $
        /// referencing a specific row or column of a cell
        /// that stays fixed during offset operations</returns>
        public static string offsetReference(string reference,
            int addToRow, int addToCol)
        {
            // A zero shift returns the input unchanged, dollar signs included.
            if (addToRow == 0 && addToCol == 0)
            {
                return reference;
            }
            CellIndex cellIndex;
            if (ReferenceToIndex(reference, out cellIndex))
            {
                var row2 = cellIndex.IsRowAbsolute ? cellIndex.Row : cellIndex.Row + addToRow;
                // Absolute parts stay fixed. The result has no dollar signs, and throws if the
                // shifted column drops below 1.
                return Utils.IndexToLetter(cellIndex.IsColAbsolute ? cellIndex.Col : cellIndex.Col + addToCol) + row2.ToString();
            }
            return "";
        }

        /// <summary>
        /// Translates a column number into a string
        /// </summary>
        /// <param name="index">an integer representing
        /// the column as computed by the procedure
        /// ReferenceToIndex</param>
        /// <returns>a string containing a string
        /// representation of the column index</returns>
        public static string IndexToLetter(int index)
        {
            // Bijective base 26: 1 is A, 26 is Z, 27 is AA.
            if (index <= 0)
            {
                throw new ArgumentException("index must be greater than 0");
            }
            string letters = "";
            int temp = index;
            int mod = 0;
            while (temp > 0)
            {
                // The -1 makes Z (26) a single letter rather than a carry.
                mod = (temp - 1) % 26;
                letters = ((char)(mod + 65)).ToString() + letters;
                temp = (temp - mod) / 26;
            }
            return letters;
        }

        /// <summary>
        /// translates a string to a column ndex according
        /// to the excel columns indexing.
        /// </summary>
        /// <param name="letters">a string repesenting an alphabetical
        /// representation of the column index</param>
        /// <returns>an integer tha represent the column index</returns>
        public static int LetterToIndex(string letters)
        {
            // Returns 0 for non-letters. The empty string also passes this check and gives 0.
            if (!IsAlpha(letters))
            {
                return 0;
            }

            int sum = 0;
            int factor = 1;

            letters = letters.ToUpper();

            for (int i = letters.Length - 1; i >= 0; i--)
            {
                // For example AB = 1*26 + 2 = 28.
                sum += (letters[i] - 64) * factor;
                factor *= 26;
            }

            return sum;
        }

        /// <summary>
        /// Checks whether the content of a cell is not a formula but a simple text
        /// and adds the proper escaping characters to the given text in order to be
        /// inserted in the resulting formula.
        /// </summary>
        /// <param name="text">excel text that has to be escaped in the formula</param>
        /// <returns>the text with the right escaping characters</returns>
        public static string EscapeText(string text)
        {
            // Text containing only double quotes is wrapped in single quotes. If both kinds of
            // quote are present, each double quote becomes a CHR(34) concatenation.
            Boolean doubleQuotes = !((text.IndexOf('\"') == - 1));
            Boolean singleQuotes = !((text.IndexOf("\'") == -1));

            if (doubleQuotes && !singleQuotes)
            {
                return "'" + text + "'";
            }
                
            if (doubleQuotes && singleQuotes)
            {
                text = text.Replace("\"", "\" + CHR(34) + \"");
                text = "\"" + text + "\"";

                // Removes empty "" pieces left where a quote was at either end.
                return text.Replace("+ \"\"", "").Replace("\"\" +", "");
            }

            return "\"" + text + "\"";
        }

        public static OpenXmlElement GetFirstOfType(Type type, OpenXmlElement parent)
        {
            foreach(OpenXmlElement child in parent)
            {
                if (child.GetType() == type)
                {
                    return child;
                }
            }
            return null;
        }
    }
}
