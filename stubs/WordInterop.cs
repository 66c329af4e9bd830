// Stand-in: Microsoft Word's interop assemblies (Microsoft.Office.Interop.Word, with
// Microsoft.Office.Core in OfficeCore.cs), working on .docx files through the Open XML SDK.
// Only the members OfficeApi.DocProp calls. A document is opened on an in-memory copy of the
// file; Save writes the copy back, Close(false) leaves the file as it was.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel
    {
        wdAlertsNone
    }

    public enum WdRemoveDocInfoType
    {
        wdRDIDocumentProperties,
        wdRDITemplate
    }

    /// <summary>
    /// Word itself, created through its CLSID.
    /// </summary>
    [Guid("000209FF-0000-0000-C000-000000000046")]
    public class Application
    {
        public bool Visible { get; set; }

        public WdAlertLevel DisplayAlerts { get; set; }

        public AddIns AddIns { get; } = new AddIns();

        public dynamic WordBasic { get; } = new WordBasicCommands();

        public Documents Documents { get; } = new Documents();

        /// <summary>
        /// Closes every document still open, saving it when SaveChanges is true.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            foreach (Document doc in Documents.Opened.ToList())
                doc.Close(ref SaveChanges, ref OriginalFormat, ref RouteDocument);
        }
    }

    /// <summary>
    /// No add-ins are loaded here, so there is nothing to unload.
    /// </summary>
    public class AddIns
    {
        public void Unload(bool RemoveFromList)
        {
        }
    }

    /// <summary>
    /// No macros run here, so disabling them changes nothing.
    /// </summary>
    public class WordBasicCommands
    {
        public void DisableAutoMacros(int disable)
        {
        }
    }

    public class Documents
    {
        internal readonly List<Document> Opened = new List<Document>();

        /// <summary>
        /// Opens the .docx FileName; the other arguments are not used.
        /// </summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly,
            ref object AddToRecentFiles, ref object PasswordDocument, ref object PasswordTemplate,
            ref object Revert, ref object WritePasswordDocument, ref object WritePasswordTemplate,
            ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            string path = (string)FileName;
            if (!File.Exists(path))
                throw new COMException("Sorry, we couldn't find your file: " + path);
            Document doc = new Document(this, path);
            Opened.Add(doc);
            return doc;
        }
    }

    public class Document
    {
        private readonly Documents mOwner;
        private readonly string mPath;
        private readonly MemoryStream mStream = new MemoryStream();
        private WordprocessingDocument mPackage;

        internal Document(Documents owner, string path)
        {
            mOwner = owner;
            mPath = path;
            byte[] bytes = File.ReadAllBytes(path);
            mStream.Write(bytes, 0, bytes.Length);
            mPackage = WordprocessingDocument.Open(mStream, true);
        }

        public void Activate()
        {
        }

        /// <summary>
        /// The settings' trackRevisions element.
        /// </summary>
        public bool TrackRevisions
        {
            get => mPackage.MainDocumentPart.DocumentSettingsPart?.Settings.GetFirstChild<TrackRevisions>() != null;
            set
            {
                Settings settings = mPackage.MainDocumentPart.DocumentSettingsPart?.Settings;
                if (settings == null || value == TrackRevisions)
                    return;
                if (value)
                    settings.AppendChild(new TrackRevisions());
                else
                    settings.GetFirstChild<TrackRevisions>().Remove();
            }
        }

        /// <summary>
        /// The custom properties, read from the custom properties part.
        /// </summary>
        public dynamic CustomDocumentProperties =>
            mPackage.CustomFilePropertiesPart?.Properties
                .Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>()
                .Select(p => new DocumentProperty(p.Name?.Value)).ToList()
            ?? new List<DocumentProperty>();

        /// <summary>
        /// wdRDIDocumentProperties drops the custom and core properties; wdRDITemplate drops the
        /// attached template.
        /// </summary>
        public void RemoveDocumentInformation(WdRemoveDocInfoType RemoveDocInfoType)
        {
            if (RemoveDocInfoType == WdRemoveDocInfoType.wdRDIDocumentProperties)
            {
                if (mPackage.CustomFilePropertiesPart != null)
                    mPackage.DeletePart(mPackage.CustomFilePropertiesPart);
                if (mPackage.CoreFilePropertiesPart != null)
                    mPackage.DeletePart(mPackage.CoreFilePropertiesPart);
                return;
            }
            DocumentSettingsPart settingsPart = mPackage.MainDocumentPart.DocumentSettingsPart;
            AttachedTemplate template = settingsPart?.Settings.GetFirstChild<AttachedTemplate>();
            if (template == null)
                return;
            if (template.Id?.Value != null)
                settingsPart.DeleteExternalRelationship(template.Id.Value);
            template.Remove();
        }

        /// <summary>
        /// "Custom XML Data" finds and deletes the custom XML parts; "Invisible Content" finds and
        /// deletes the runs formatted hidden.
        /// </summary>
        public DocumentInspectors DocumentInspectors =>
            new DocumentInspectors(
                new DocumentInspector("Custom XML Data",
                    () => mPackage.MainDocumentPart.CustomXmlParts.Any(),
                    () => mPackage.MainDocumentPart.DeleteParts(mPackage.MainDocumentPart.CustomXmlParts.ToList())),
                new DocumentInspector("Invisible Content",
                    () => HiddenRuns().Any(),
                    () => HiddenRuns().ToList().ForEach(r => r.Remove())));

        private IEnumerable<Run> HiddenRuns()
        {
            return mPackage.MainDocumentPart.Document.Descendants<Run>()
                .Where(r => r.RunProperties?.Vanish is Vanish v && (v.Val == null || v.Val.Value));
        }

        /// <summary>
        /// Writes the in-memory copy back to the file.
        /// </summary>
        public void Save()
        {
            mPackage.Dispose();
            File.WriteAllBytes(mPath, mStream.ToArray());
            mPackage = WordprocessingDocument.Open(mStream, true);
        }

        /// <summary>
        /// Saves first when SaveChanges is true; otherwise the changes are discarded.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            if (SaveChanges is bool save && save)
                Save();
            mPackage.Dispose();
            mOwner.Opened.Remove(this);
        }
    }
}
