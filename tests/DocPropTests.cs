/*
 * Checks OfficeApi.DocProp.RemoveAll against a .docx built with the Open XML SDK. A file whose
 * custom property has a marker name loses that property, its template link, its custom XML and its
 * hidden text. A file without a marker keeps its bytes, and a missing path returns 0. Each test
 * gets a fresh temporary folder, which Dispose deletes again.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.CustomProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.VariantTypes;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

public class DocPropTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test has its own folder and the fixed
    /// file name below cannot collide.
    /// </summary>
    private readonly string mFolder = Directory.CreateTempSubdirectory("docprop").FullName;

    public void Dispose()
    {
        Directory.Delete(mFolder, true);
    }

    /// <summary>
    /// Writes a .docx with a custom property, a custom XML part, an attached template and a
    /// hidden run next to a visible one.
    /// </summary>
    private string WriteDocx(string property)
    {
        string path = Path.Combine(mFolder, "doc.docx");
        using (WordprocessingDocument doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
        {
            MainDocumentPart main = doc.AddMainDocumentPart();
            main.Document = new Document(new Body(new Paragraph(
                new Run(new Text("visible")),
                new Run(new RunProperties(new Vanish()), new Text("hidden")))));
            CustomXmlPart xml = main.AddCustomXmlPart(CustomXmlPartType.CustomXml);
            using (StreamWriter writer = new StreamWriter(xml.GetStream()))
                writer.Write("<data>x</data>");
            DocumentSettingsPart settingsPart = main.AddNewPart<DocumentSettingsPart>();
            // The template is linked through an external relationship whose id the
            // AttachedTemplate element carries, so removing the template means deleting both, as
            // the assertions on the settings part check.
            string id = settingsPart.AddExternalRelationship(
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/attachedTemplate",
                new Uri("file:///C:/Templates/Custom.dotm")).Id;
            settingsPart.Settings = new Settings(new AttachedTemplate { Id = id });
            doc.AddCustomFilePropertiesPart().Properties = new DocumentFormat.OpenXml.CustomProperties.Properties(
                new CustomDocumentProperty(new VTLPWSTR("1"))
                {
                    FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}",
                    PropertyId = 2,
                    Name = property
                });
        }
        return path;
    }

    [Theory]
    [InlineData("_KCRefreshContent")]
    [InlineData("CDP_CustomizationAssembly")]
    public void RemoveAll_MarkedFile_LosesPropertiesTemplateCustomXmlAndHiddenRuns(string marker)
    {
        string path = WriteDocx(marker);

        // 1 is RemoveAll's success result; the file is reopened read-only only after RemoveAll has
        // returned.
        Assert.Equal(1, new OfficeApi.DocProp().RemoveAll(path));

        using WordprocessingDocument doc = WordprocessingDocument.Open(path, false);
        MainDocumentPart main = doc.MainDocumentPart;
        Assert.Null(doc.CustomFilePropertiesPart);
        Assert.Empty(main.CustomXmlParts);
        Assert.Null(main.DocumentSettingsPart.Settings.GetFirstChild<AttachedTemplate>());
        Assert.Empty(main.DocumentSettingsPart.ExternalRelationships);
        // The hidden run's text is gone, leaving only the visible run in the body's text.
        Assert.Equal("visible", main.Document.Body.InnerText);
    }

    [Fact]
    public void RemoveAll_UnmarkedFile_IsLeftUnchanged()
    {
        string path = WriteDocx("Author");
        byte[] before = File.ReadAllBytes(path);

        Assert.Equal(1, new OfficeApi.DocProp().RemoveAll(path));

        // Comparing the bytes shows that the file was not rewritten at all, not merely that its
        // content survived.
        Assert.Equal(before, File.ReadAllBytes(path));
    }

    [Fact]
    public void RemoveAll_MissingFile_ReturnsZero()
    {
        Assert.Equal(0, new OfficeApi.DocProp().RemoveAll(Path.Combine(mFolder, "missing.docx")));
    }
}
