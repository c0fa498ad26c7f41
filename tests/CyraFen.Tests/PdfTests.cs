/*
 * Drives PDF export end to end: writes a fixed XML document to a temp folder, starts the workbench
 * with that path as its argument, clicks Export PDF, and fills in the property form through the
 * modal-form helper. The PDF is then opened with iTextSharp, and its raw page content streams are
 * searched for parenthesised text operands. One test checks section numbers and table cells, one
 * turns on web page snapshots using url2bmp.exe, and one checks the dialog shown when no document
 * is open.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using ICSharpCode.SharpDevelop.Gui;
using CyraFen.SeldaZa;
using Xunit;

namespace CyraFen.Tests
{
    public class PdfTests
    {
        /// <summary>
        /// Root holds Music (two rows, plus a nested Jazz folder) and Links, whose recordset has
        /// type *.htm, a name|path column list and previewcolumn 1.
        /// </summary>
        const string Document = "<Folder name='Root'>"
            + "<Folder name='Music'><Recordset name='Music' type='*.*' columnlist='Title|Year'>"
            + "<Fields name='0'><Field name='Title'>Alpha</Field><Field name='Year'>1999</Field></Fields>"
            + "<Fields name='1'><Field name='Title'>Beta</Field><Field name='Year'>2001</Field></Fields></Recordset>"
            + "<Folder name='Jazz'><Recordset name='Jazz' type='*.*' columnlist='Title|Year'>"
            + "<Fields name='0'><Field name='Title'>Gamma</Field><Field name='Year'>1959</Field></Fields></Recordset></Folder></Folder>"
            + "<Folder name='Links'><Recordset name='Links' type='*.htm' columnlist='name|path' previewcolumn='1'>"
            + "<Fields name='0'><Field name='name'>Example</Field><Field name='path'>http://www.example.test/</Field></Fields></Recordset></Folder>"
            + "</Folder>";

        /// <summary>Opens the document from the command line, exports it from the menu with the
        /// property form answered by setup, and returns the PDF's page contents.</summary>
        static string Export(Action<PdfProperty> setup, out PdfReader reader)
        {
            string dir = Ui.TempDir();
            string xml = Path.Combine(dir, "doc.xml");
            File.WriteAllText(xml, Document);
            string pdf = Path.Combine(dir, "doc.pdf");
            DefaultWorkbench workbench = Program.CreateWorkbench(new[] { xml });

            // Expects the property form followed by one CyraFen dialog; every form gets OK, and
            // the property form first gets its output file set and the caller's changes applied.
            Assert.Equal(new[] { "Properties", "CyraFen" }, Ui.Answer(delegate { Ui.Click(workbench, "Export PDF"); }, delegate(Form form)
            {
                if (form is PropertyForm)
                {
                    PdfProperty property = (PdfProperty)((PropertyForm)form).propertyGrid.SelectedObject;
                    // The PDF title defaults to the root folder's name.
                    Assert.Equal("Root", property.PdfTitle);
                    property.FileName = pdf;
                    setup(property);
                }
                return DialogResult.OK;
            }));

            reader = new PdfReader(pdf);
            StringBuilder text = new StringBuilder();
            // iTextSharp numbers pages from 1, hence the inclusive upper bound.
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                // Content streams are decoded as ASCII, so text written as plain literal strings
                // shows up as "(Alpha)" and similar.
                text.Append(Encoding.ASCII.GetString(reader.GetPageContent(page)));
            }
            return text.ToString();
        }

        [Fact]
        public void ExportsSectionsAndTables()
        {
            PdfReader reader;
            string text = Export(delegate { }, out reader);

            // Sections are numbered by depth: Root is 1, Music 1.1, Jazz 1.1.1, and Links 1.2.
            foreach (string cell in new[] { "(1.1.1. )", "(Jazz)", "(1.2. )", "(Links)", "(Title)", "(Year)", "(Alpha)", "(1999)", "(Beta)", "(2001)", "(Gamma)", "(1959)", "(Example)", "(http://www.example.test/)" })
            {
                Assert.Contains(cell, text);
            }
            // Rows keep their document order in the table.
            Assert.True(text.IndexOf("(Alpha)") < text.IndexOf("(Beta)"));
        }

        [Fact]
        public void ExportsWebPageSnapshots()
        {
            // url2bmp is looked up beside the program's folder, which is the test host's here
            string url2bmp = Path.GetFullPath(Path.Combine(Application.StartupPath, "..", "data", "infovistadata"));
            Directory.CreateDirectory(url2bmp);
            // Copies url2bmp.exe from the repository's out folder into that location, overwriting
            // any earlier copy.
            File.Copy(Path.Combine(Ui.Root, "out", "data", "infovistadata", "url2bmp.exe"), Path.Combine(url2bmp, "url2bmp.exe"), true);
            PdfReader reader;

            string text = Export(delegate(PdfProperty property) { property.ExportWebPage = true; }, out reader);

            // With web page export on, the Links row appears as a "name: " label plus its URL, and
            // the Music table text is absent.
            Assert.Contains("(name: )", text);
            Assert.Contains("(http://www.example.test/)", text);
            Assert.DoesNotContain("(Alpha)", text);
            int images = 0;
            // Walks every cross-reference entry and counts image XObjects; a single image 1024
            // pixels wide is expected for the single Links row.
            for (int i = 0; i < reader.XrefSize; i++)
            {
                PdfObject obj = reader.GetPdfObject(i);
                if (obj != null && obj.IsStream() && PdfName.Image.Equals(((PdfDictionary)obj).Get(PdfName.Subtype)))
                {
                    Assert.Equal("1024", ((PdfDictionary)obj).Get(PdfName.Width).ToString());
                    images++;
                }
            }
            Assert.Equal(1, images);
        }

        [Fact]
        public void WithoutDocumentAsksForAFile()
        {
            // With no arguments, no document is open, so the only modal form expected is the
            // CyraFen dialog.
            DefaultWorkbench workbench = Program.CreateWorkbench(new string[0]);

            Assert.Equal(new[] { "CyraFen" }, Ui.Answer(delegate { Ui.Click(workbench, "Export PDF"); }));
        }
    }
}
