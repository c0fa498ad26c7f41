/*
 * Exercises the local importers and the drag-and-drop helper against real folders created under
 * the temp directory. The favorites tests point the current user's Favorites shell-folder registry
 * value at a fresh tree of .url files, call ImportFavoriteToXml.Load and query the returned XML
 * with XPath. The folder test does the same with ImportFileToXml and a file pattern. Event
 * handlers either record each event's Count or change the tree while Load is running. The drop
 * test calls a Control's protected drag handlers directly, with no mouse involved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using CyraFen.SeldaZa;
using Xunit;

namespace CyraFen.Tests
{
    public class LocalTests
    {
        /// <summary>
        /// Creates the folder and any missing parents, then returns the full file path so callers
        /// can compare it with file metadata.
        /// </summary>
        static string Write(string dir, string name, string text)
        {
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text);
            return file;
        }

        static string[] Column(XmlNode node, string folderPath, string field)
        {
            return node.SelectNodes(folderPath + "/Recordset/Fields/Field[@name='" + field + "']").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        [Fact]
        public void FavoritesBecomeFoldersOfNameAndPath()
        {
            string favorites = Ui.TempDir();
            // The shortcut name and URL contain & and ', so escaping has to survive into the XML
            // and back out of it.
            Write(favorites, "Tom & Jerry's.url", "[InternetShortcut]\r\nURL=http://a.example/?x=1&y=2\r\n");
            // A [DEFAULT] section with BASEURL comes before [InternetShortcut]; the assertion on
            // this folder expects the URL value, not BASEURL.
            Write(Path.Combine(favorites, "News & Views'"), "Daily.url", "[DEFAULT]\r\nBASEURL=http://other.example/\r\n[InternetShortcut]\r\nURL=http://daily.example/\r\n");
            Write(Path.Combine(favorites, "Tech"), "Top.url", "[InternetShortcut]\r\nURL=http://top.example/\r\n");
            Write(Path.Combine(favorites, "Tech", "Deep"), "Bottom.url", "[InternetShortcut]\r\nURL=http://bottom.example/\r\n");
            // Writes the Favorites value that the assertions expect the importer to have read; the
            // value stays in the current user's registry after the test.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders").SetValue("Favorites", favorites);
            ImportFavoriteToXml importer = new ImportFavoriteToXml();
            List<int> counts = new List<int>();
            importer.FavoriteEvent += delegate(object sender, FavoriteEventArgs e) { counts.Add(e.Count); };

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(importer.Load());

            // Shortcuts that sit directly in a folder land in a child folder named Self, as the
            // assertions for the top folder and for Tech show.
            XmlNode root = doc.SelectSingleNode("/Folder[@name='CyraFen']");
            Assert.Equal(new[] { "Tom & Jerry's" }, Column(root, "Folder[@name='Self']", "name"));
            Assert.Equal(new[] { "http://a.example/?x=1&y=2" }, Column(root, "Folder[@name='Self']", "path"));
            // The folder name holds an apostrophe, so this predicate quotes it with double quotes.
            Assert.Equal(new[] { "http://daily.example/" }, Column(root, "Folder[@name=\"News & Views'\"]", "path"));
            Assert.Equal(new[] { "Top" }, Column(root, "Folder[@name='Tech']/Folder[@name='Self']", "name"));
            Assert.Equal(new[] { "http://bottom.example/" }, Column(root, "Folder[@name='Tech']/Folder[@name='Deep']", "path"));
            // The progress Count values must run 1 through 9 with no gaps or repeats.
            Assert.Equal(Enumerable.Range(1, 9), counts);
        }

        [Fact]
        public void FolderThatCannotBeListedIsClosedAndLoadRunsAgain()
        {
            string favorites = Ui.TempDir();
            Write(Path.Combine(favorites, "Gone"), "Old.url", "[InternetShortcut]\r\nURL=http://old.example/\r\n");
            Write(Path.Combine(favorites, "Kept"), "New.url", "[InternetShortcut]\r\nURL=http://new.example/\r\n");
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders").SetValue("Favorites", favorites);
            ImportFavoriteToXml importer = new ImportFavoriteToXml();
            // the folder goes away between its opening element and the listing of its contents
            importer.FavoriteEvent += delegate(object sender, FavoriteEventArgs e) { if (e.Favorite.StartsWith("Gone(")) Directory.Delete(Path.Combine(favorites, "Gone"), true); };
            XmlDocument doc = new XmlDocument();

            // Exactly one modal form, captioned CyraFen, is expected while Load runs; it is
            // answered OK and Load still returns XML.
            Assert.Equal(new[] { "CyraFen" }, Ui.Answer(delegate { doc.LoadXml(importer.Load()); }));
            // The vanished folder contributes no path rows, while its sibling is still imported in
            // full.
            Assert.Empty(Column(doc, "/Folder/Folder[@name='Gone']", "path"));
            Assert.Equal(new[] { "http://new.example/" }, Column(doc, "/Folder/Folder[@name='Kept']", "path"));

            // A second Load on the same importer must succeed: with Gone absent only Self and Kept
            // remain, and Self appears even with no top-level shortcuts.
            doc.LoadXml(importer.Load());
            Assert.Equal(new[] { "Self", "Kept" }, doc.SelectNodes("/Folder/Folder").Cast<XmlElement>().Select(f => f.GetAttribute("name")));
        }

        [Fact]
        public void FolderFilesBecomeRowsPerDirectory()
        {
            string top = Ui.TempDir();
            string file = Write(top, "a & b.txt", "hello");
            Write(top, "notes.md", "skipped by the filter");
            Write(Path.Combine(top, "x & y"), "c.txt", "");
            Write(Path.Combine(top, "nested"), "d.txt", "");
            Write(Path.Combine(top, "nested", "deep"), "e.txt", "");
            // The pattern limits rows to .txt files, so notes.md must not appear anywhere.
            ImportFileToXml importer = new ImportFileToXml("*.txt");
            importer.DirectoryPath = top;
            List<int> counts = new List<int>();
            importer.ImportFileEvent += delegate(object sender, ImportFileEventArgs e) { counts.Add(e.Count); };

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(importer.Load());

            XmlNode root = doc.SelectSingleNode("/Folder[@name='CyraFen']");
            // The recordset is named File and its type attribute carries the pattern passed to the
            // constructor.
            XmlElement recordset = (XmlElement)root.SelectSingleNode("Folder[@name='Self']/Recordset[@name='File']");
            Assert.Equal("*.txt", recordset.GetAttribute("type"));
            // Field order is name without extension, extension without dot, size in bytes ("hello"
            // gives 5), last write time in the current culture's ToString form, then full path.
            Assert.Equal(new[] { "a & b", "txt", "5", File.GetLastWriteTime(file).ToString(), file },
                recordset.SelectNodes("Fields/Field").Cast<XmlNode>().Select(n => n.InnerText));
            Assert.Equal(new[] { "c" }, Column(root, "Folder[@name='x & y']", "name"));
            Assert.Equal(new[] { "d" }, Column(root, "Folder[@name='nested']/Folder[@name='Self']", "name"));
            Assert.Equal(new[] { "e" }, Column(root, "Folder[@name='nested']/Folder[@name='deep']", "name"));
            // As with favorites, the progress Count values must run 1 through 9 consecutively.
            Assert.Equal(Enumerable.Range(1, 9), counts);
        }

        /// <summary>
        /// Exposes the protected OnDragEnter and OnDragDrop so a test can raise the events that
        /// UrlDragDropManager handles.
        /// </summary>
        class DropTarget : Control
        {
            public DragDropEffects DragIn(IDataObject data)
            {
                // Allowed effects are All and the starting effect is Copy; the value returned is
                // whatever effect the DragEnter handler leaves.
                DragEventArgs e = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.Copy);
                OnDragEnter(e);
                return e.Effect;
            }

            public void Drop(IDataObject data)
            {
                // The drop starts with effect Link; nothing is returned, since the result is
                // observed through the manager's UrlDragDrop callback.
                OnDragDrop(new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.Link));
            }
        }

        [Fact]
        public void DroppedUrlIsRaisedAsUri()
        {
            DropTarget target = new DropTarget();
            // Constructing the manager over the control has to switch on AllowDrop, as the first
            // assertion checks.
            UrlDragDropManager manager = new UrlDragDropManager(target);
            List<Uri> uris = new List<Uri>();
            manager.UrlDragDrop = delegate(object sender, UrlDragDropManager.UrlDragDropEventArgs e) { uris.Add(e.Uri); };
            DataObject link = new DataObject();
            // The UniformResourceLocator format marks the data as a link; its stream content is
            // not what the assertion reads.
            link.SetData("UniformResourceLocator", new MemoryStream(new byte[] { 104 }));
            // SetData with a plain string stores it as text; the expected Uri is the part before
            // the newline, and the title after it is dropped.
            link.SetData("http://www.example.test/page\nExample page");
            DataObject words = new DataObject("just some words");

            Assert.True(target.AllowDrop);
            Assert.Equal(DragDropEffects.Link, target.DragIn(link));
            // Plain text with no UniformResourceLocator format must be refused with None.
            Assert.Equal(DragDropEffects.None, target.DragIn(words));
            target.Drop(link);
            target.Drop(words);

            // Only the link drop raises the callback; dropping the plain words adds nothing.
            Assert.Equal(new[] { new Uri("http://www.example.test/page") }, uris);
        }
    }
}
