/*
 * Raised by the formula converter for formula constructs the target syntax cannot express.
 */
using System;

namespace OpenXmlTools
{
    public class FormulaNotSupportedException: Exception
    {
        public FormulaNotSupportedException()
        {
        }

        public FormulaNotSupportedException(string message) : base(message)
        {
        }
    }
}
