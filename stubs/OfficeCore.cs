// Stand-in: the parts of Microsoft Office's interop assembly (Microsoft.Office.Core) that
// OfficeApi.DocProp calls, for the Word stand-in in WordInterop.cs. Only those members.
using System;

namespace Microsoft.Office.Core
{
    public enum MsoDocInspectorStatus
    {
        msoDocInspectorStatusDocOk,
        msoDocInspectorStatusIssueFound
    }

    /// <summary>
    /// A custom document property; only its name is read.
    /// </summary>
    public class DocumentProperty
    {
        public DocumentProperty(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// The document's inspectors, 1-based as in Office.
    /// </summary>
    public class DocumentInspectors
    {
        private readonly DocumentInspector[] mItems;

        public DocumentInspectors(params DocumentInspector[] items)
        {
            mItems = items;
        }

        public int Count => mItems.Length;

        public DocumentInspector this[int index] => mItems[index - 1];
    }

    /// <summary>
    /// An inspector: Inspect reports whether it finds anything, Fix removes it.
    /// </summary>
    public class DocumentInspector
    {
        private readonly Func<bool> mFind;
        private readonly Action mFix;

        public DocumentInspector(string name, Func<bool> find, Action fix)
        {
            Name = name;
            mFind = find;
            mFix = fix;
        }

        public string Name { get; }

        public void Inspect(out MsoDocInspectorStatus Status, out string Results)
        {
            bool found = mFind();
            Status = found ? MsoDocInspectorStatus.msoDocInspectorStatusIssueFound : MsoDocInspectorStatus.msoDocInspectorStatusDocOk;
            Results = found ? Name + " found." : "";
        }

        public void Fix(out MsoDocInspectorStatus Status, out string Results)
        {
            mFix();
            Status = MsoDocInspectorStatus.msoDocInspectorStatusDocOk;
            Results = "";
        }
    }
}
