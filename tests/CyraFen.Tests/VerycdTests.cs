/*
 * Tests the VeryCD import against the local web server serving copied pages. Each run starts a
 * workbench, deletes verycd.xml and the saved properties file, resets CyraFen.Verycd.Index to 0,
 * opens the import form from the menu, and presses its single button. The index holds the highest
 * topic number reached, so later imports fetch only newer topics and keep the existing ones. The
 * first test edits the copied pages between imports and restarts the workbench to check that the
 * index is saved and loaded. The others cover a stopped server and the ImportVerycdToXml2 class
 * used directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.Core;
using ICSharpCode.SharpDevelop.Gui;
using CyraFen.CyraFenEditor;
using CyraFen.SeldaZa;
using Xunit;

namespace CyraFen.Tests
{
    public class VerycdTests
    {
        static Properties Settings
        {
            // Returns the CyraFen property set, with an empty Properties as the default when none
            // exists.
            get { return PropertyService.Get("CyraFen", new Properties()); }
        }

        static ImportVerycdForm OpenForm(out DefaultWorkbench workbench)
        {
            workbench = Program.CreateWorkbench(new string[0]);
            // Removes the output of earlier runs, so file assertions only see this run.
            File.Delete(Path.Combine(CyraFenService.DefaultFilePath, "verycd.xml"));
            // Deleting the saved properties file keeps an earlier run's index from being loaded at
            // startup.
            string saved = Path.Combine(Application.StartupPath, "..", "data", "properties.xml");
            if (File.Exists(saved))
            {
                File.Delete(saved);
            }
            Settings.Set("CyraFen.Verycd.Index", "0");
            Ui.Click(workbench, "Import VeryCD");
            // Takes the most recently opened import form in case earlier tests left one open.
            return Application.OpenForms.OfType<ImportVerycdForm>().Last();
        }

        static void Import(ImportVerycdForm form)
        {
            // Single throws unless the form has exactly one button.
            form.Controls.OfType<Button>().Single().PerformClick();
        }

        static string[] Titles(XmlDocument doc)
        {
            // Sorted so assertions do not depend on the order of folders in the document.
            return doc.SelectNodes("//Field[@name='title']").Cast<XmlNode>().Select(n => n.InnerText).OrderBy(t => t).ToArray();
        }

        [Fact]
        public void ImportTwiceFetchesOnlyNewerItemsAndKeepsOldOnes()
        {
            WebServer server;
            string pages = Ui.StartWeb(out server);
            DefaultWorkbench workbench;
            ImportVerycdForm form = OpenForm(out workbench);
            string file = Path.Combine(CyraFenService.DefaultFilePath, "verycd.xml");

            Import(form);

            // topic 5 has no resource information and is skipped
            XmlDocument doc = Ui.Document(workbench);
            Assert.Equal(new[] { "Film One 动作片", "Film Three", "Song Four", "Song Two" }, Titles(doc));
            // The first column, publishtime, holds the listing's date and time text.
            Assert.Equal("2008-01-01 10:00", doc.SelectSingleNode("/Folder/Folder[@name='电影']/Folder[@name='动作']/Recordset[@columnlist='publishtime|title|url']/Fields/Field").InnerText);
            // Song Two and Song Four both land in 流行, giving two rows.
            Assert.Equal(2, doc.SelectNodes("/Folder[@name='VeryCD']/Folder/Folder[@name='流行']/Recordset/Fields").Count);
            Assert.Contains("Film One 动作片", File.ReadAllText(file));
            // The index is 5 even though topic 5 was skipped.
            Assert.Equal("5", Settings.Get("CyraFen.Verycd.Index", ""));
            // the index is saved when the main window closes and loaded again at the next start
            workbench.Show();
            workbench.Close();
            Settings.Set("CyraFen.Verycd.Index", "0");
            workbench = Program.CreateWorkbench(new string[0]);

            string archive = Path.Combine(pages, "lib.verycd.com", "archive");
            // Adds a listing page 3 link, labelled No.6-7, ahead of page 1 in the archive index.
            File.WriteAllText(Path.Combine(archive, "index.html"), File.ReadAllText(Path.Combine(archive, "index.html"))
                .Replace("<dd><a href=\"1.html\">", "<dd><a href=\"3.html\">No.6-7</a></dd>\n<dd><a href=\"1.html\">"));
            // Page 3 is built from page 2, renumbered to start at 6 and listing topics 6 and 7.
            File.WriteAllText(Path.Combine(archive, "3.html"), File.ReadAllText(Path.Combine(archive, "2.html"))
                .Replace("start=\"4\"", "start=\"6\"").Replace("topics/4/\">Song Four", "topics/6/\">Film Six").Replace("topics/5/\">Removed Five", "topics/7/\">Song Seven"));
            string topics = Path.Combine(pages, "www.verycd.com", "topics");
            Directory.CreateDirectory(Path.Combine(topics, "6"));
            Directory.CreateDirectory(Path.Combine(topics, "7"));
            // Topic 6 reuses topic 1's page, yet is expected as Film Six, so titles come from the
            // listing's link text.
            File.WriteAllText(Path.Combine(topics, "6", "index.html"), File.ReadAllText(Path.Combine(topics, "1", "index.html")));
            // The &amp; entity must decode to & in the folder name 摇滚 & 民谣.
            File.WriteAllText(Path.Combine(topics, "7", "index.html"), File.ReadAllText(Path.Combine(topics, "4", "index.html")).Replace("音乐/流行", "音乐/摇滚 &amp; 民谣"));
            // an old item fetched again would come back under the changed category
            File.WriteAllText(Path.Combine(topics, "1", "index.html"), File.ReadAllText(Path.Combine(topics, "1", "index.html")).Replace("电影/动作", "电影/旧"));
            // a listing page that has lost its list is skipped
            File.WriteAllText(Path.Combine(archive, "2.html"), "<html><body><p>moved</p></body></html>");

            Import(form);

            doc = Ui.Document(workbench);
            // The three old titles remain and the new topics 6 and 7 are added.
            Assert.Equal(new[] { "Film One 动作片", "Film Six", "Film Three", "Song Four", "Song Seven", "Song Two" }, Titles(doc));
            // Film Six joins Film One under 动作, taking its category from the copied topic page.
            Assert.Equal(2, doc.SelectNodes("/Folder/Folder[@name='电影']/Folder[@name='动作']/Recordset/Fields").Count);
            Assert.Equal("Song Seven", doc.SelectSingleNode("/Folder/Folder[@name='音乐']/Folder[@name='摇滚 & 民谣']/Recordset/Fields/Field[@name='title']").InnerText);
            // No 旧 folder shows that topic 1 was not fetched again.
            Assert.Empty(doc.SelectNodes("//Folder[@name='旧']"));
            Assert.Equal("7", Settings.Get("CyraFen.Verycd.Index", ""));

            // nothing new: no item comes back twice
            Import(form);

            // The third import finds nothing above 7, so the count stays at six and the index is
            // unchanged.
            Assert.Equal(6, Titles(Ui.Document(workbench)).Length);
            Assert.Equal("7", Settings.Get("CyraFen.Verycd.Index", ""));
            server.Stop();
            form.Close();
        }

        [Fact]
        public void UnreachableSiteReportsErrorAndWritesNoFile()
        {
            WebServer server;
            Ui.StartWeb(out server);
            // Stopping the server first makes every request fail.
            server.Stop();
            DefaultWorkbench workbench;
            ImportVerycdForm form = OpenForm(out workbench);

            Import(form);

            // The failure is reported in the status label, no file is written, and the pad has no
            // document.
            Assert.StartsWith("Error: ", workbench.StatusLabel.Text);
            Assert.False(File.Exists(Path.Combine(CyraFenService.DefaultFilePath, "verycd.xml")));
            Assert.Null(Ui.Document(workbench));
            form.Close();
        }

        [Fact]
        public void ArchiveIsImportedThroughParallelDownloads()
        {
            WebServer server;
            // StartWeb returns the copied pages folder; topic 3's category is given an encoded
            // ampersand.
            string topic = Path.Combine(Ui.StartWeb(out server), "www.verycd.com", "topics", "3", "index.html");
            File.WriteAllText(topic, File.ReadAllText(topic).Replace("电影/喜剧", "电影/喜剧 &amp; 动画"));
            string xml = null;

            // Loads the archive directly through ImportVerycdToXml2 with pattern *.htm; one
            // CyraFen dialog is expected and answered OK.
            Assert.Equal(new[] { "CyraFen" }, Ui.Answer(delegate { xml = new ImportVerycdToXml2("*.htm").LoadXml(); }));

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            Assert.Equal(new[] { "Film One 动作片", "Film Three", "Song Four", "Song Two" }, Titles(doc));
            // The recordset type carries the pattern, and the folder name has its &amp; decoded.
            Assert.Equal("*.htm", ((XmlElement)doc.SelectSingleNode("/Folder[@name='VeryCD']/Folder[@name='电影']/Folder[@name='喜剧 & 动画']/Recordset")).GetAttribute("type"));
            server.Stop();
        }
    }
}
