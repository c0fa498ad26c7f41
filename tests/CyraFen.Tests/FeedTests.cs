/*
 * Feeds small RSS and OPML documents, from temporary files or the local test web server, through
 * the importers. It checks the Folder, Recordset, Fields and Field tree that they build. Load
 * hooks ImportItemEvent before LoadXml, so each test also sees, in order, the Count carried by
 * each reported item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using CyraFen.SeldaZa;
using Xunit;

namespace CyraFen.Tests
{
    public class FeedTests
    {
        static string WriteFile(string name, string text)
        {
            string file = Path.Combine(Ui.TempDir(), name);
            File.WriteAllText(file, text);
            // The importers take a URI, so the temporary path is turned into a file URI.
            return new Uri(file).AbsoluteUri;
        }

        static XmlDocument Load(ImportItemToXml importer, List<int> counts)
        {
            importer.ImportItemEvent += delegate(object sender, ImportItemEventArgs e) { counts.Add(e.Count); };
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(importer.LoadXml());
            return doc;
        }

        static string[] Row(XmlNode fields)
        {
            // Flattens one Fields row into "name=text" strings in column order, for example
            // "Title=One".
            return fields.ChildNodes.Cast<XmlNode>().Select(f => f.Attributes["name"].Value + "=" + f.InnerText).ToArray();
        }

        [Fact]
        public void RssFromFileSkipsEmptyItemsAndFillsCategory()
        {
            string url = WriteFile("feed.xml", "<rss version='2.0'><channel><title>News &amp; Views</title>"
                + "<item><title>One</title><category>Tech</category><description>&lt;p&gt;A &amp;amp; B&lt;/p&gt;</description><author>ann@mail.example</author>"
                + "<link>http://news.example/1</link><comments>http://news.example/1#c</comments><pubDate>Mon, 05 Jan 2009 10:00:00 GMT</pubDate></item>"
                + "<item><link>http://news.example/empty</link></item>"
                + "<item><description>Only text</description></item></channel></rss>");
            List<int> counts = new List<int>();

            // Of the two sparse items, only one becomes a row, and that row gets the channel title
            // as its category.
            XmlDocument doc = Load(new ImportRssToXml("*.htm", url), counts);

            XmlElement recordset = (XmlElement)doc.SelectSingleNode("/Folder[@name='RSS 2.0']/Folder[@name='News & Views']/Recordset[@name='News & Views']");
            Assert.Equal("Category|Title|Description|Author|PubDate|Link|Comments", recordset.GetAttribute("columnlist"));
            Assert.Equal("*.htm", recordset.GetAttribute("type"));
            // The description is unescaped once: &lt;p&gt; comes back as <p>, while &amp;amp;
            // stays &amp;. PubDate is the GMT time converted to local time and written in the
            // local DateTime format.
            Assert.Equal(new[] { "Category=Tech", "Title=One", "Description=<p>A &amp; B</p>", "Author=ann@mail.example",
                "PubDate=" + new DateTime(2009, 1, 5, 10, 0, 0, DateTimeKind.Utc).ToLocalTime(), "Link=http://news.example/1", "Comments=http://news.example/1#c" },
                Row(recordset.ChildNodes[0]));
            Assert.Equal("Category=News & Views", Row(recordset.ChildNodes[1])[0]);
            Assert.Equal(2, recordset.ChildNodes.Count);
            // One event per row written, counting from 1.
            Assert.Equal(new[] { 1, 2 }, counts);
        }

        [Fact]
        public void RssOverHttpThroughTheProxy()
        {
            WebServer server;
            Ui.StartWeb(out server);

            XmlDocument doc = Load(new ImportRssToXml("*.htm", "http://blog.example/download/opml.xml"), new List<int>());

            // Only the titles are checked, under a folder named after the channel title.
            Assert.Equal(new[] { "First post", "Second post" }, doc.SelectNodes("/Folder/Folder[@name='Example Blog']/Recordset/Fields/Field[@name='Title']").Cast<XmlNode>().Select(n => n.InnerText));
            server.Stop();
        }

        [Fact]
        public void OpmlMakesAFolderPerTopOutline()
        {
            string outline = "<outline text='Blog A' type='rss' description='About A' htmlUrl='http://a.example/' xmlUrl='http://a.example/rss'/><outline text='Blog B' type='rss'/>";
            List<int> counts = new List<int>();

            // Both runs add to the same counts list: the flat file reports 1 and 2, the grouped
            // one 1, 2 and 3, giving 1,2,1,2,3.
            XmlDocument flat = Load(new ImportOpmlToXml("*.htm", WriteFile("flat.opml", "<opml><head><title>Reading</title></head><body>" + outline + "</body></opml>")), counts);
            XmlDocument grouped = Load(new ImportOpmlToXml("*.htm", WriteFile("grouped.opml", "<opml><head><title>Reading</title></head><body>"
                + "<outline text='Tech'>" + outline + "</outline><outline text='Art'><outline text='Blog C'/></outline></body></opml>")), counts);

            // With no grouping outlines, the one folder is named after the OPML head title; with
            // them, each top outline gets its own folder.
            Assert.Equal(new[] { "Reading" }, flat.SelectNodes("/Folder[@name='OPML']/Folder").Cast<XmlElement>().Select(f => f.GetAttribute("name")));
            XmlElement recordset = (XmlElement)flat.SelectSingleNode("/Folder/Folder/Recordset");
            Assert.Equal("Type|Text|Description|HtmlUrl|XmlUrl", recordset.GetAttribute("columnlist"));
            Assert.Equal(new[] { "Type=rss", "Text=Blog A", "Description=About A", "HtmlUrl=http://a.example/", "XmlUrl=http://a.example/rss" }, Row(recordset.ChildNodes[0]));
            // Missing attributes give empty fields, not missing ones.
            Assert.Equal(new[] { "Type=rss", "Text=Blog B", "Description=", "HtmlUrl=", "XmlUrl=" }, Row(recordset.ChildNodes[1]));
            Assert.Equal(new[] { "Tech", "Art" }, grouped.SelectNodes("/Folder[@name='OPML']/Folder").Cast<XmlElement>().Select(f => f.GetAttribute("name")));
            Assert.Equal(2, grouped.SelectNodes("/Folder/Folder[@name='Tech']/Recordset/Fields").Count);
            // Text is the second column, after Type.
            Assert.Equal("Text=Blog C", Row(grouped.SelectSingleNode("/Folder/Folder[@name='Art']/Recordset/Fields"))[1]);
            Assert.Equal(new[] { 1, 2, 1, 2, 3 }, counts);
        }

        [Fact]
        public void BlogFeedBecomesRowsOfItsOwnElements()
        {
            WebServer server;
            string pages = Ui.StartWeb(out server);
            List<int> counts = new List<int>();

            // ImportBlogToXml is given no URL; the last step of this test shows that its result
            // depends on the opml.xml the test server returns.
            XmlDocument doc = Load(new ImportBlogToXml("*.htm"), counts);

            XmlElement recordset = (XmlElement)doc.SelectSingleNode("/Folder[@name='RSS 2.0']/Folder[@name='Example Blog']/Recordset");
            // The columns are the item's own child element names in order, and the fields keep the
            // raw text, so pubDate stays unparsed and description keeps its markup.
            Assert.Equal("title|link|description|pubDate", recordset.GetAttribute("columnlist"));
            Assert.Equal(new[] { "title=First post", "link=http://blog.example/1", "description=Hello <b>world</b> & friends", "pubDate=Mon, 05 Jan 2009 10:00:00 GMT" },
                Row(recordset.ChildNodes[0]));
            Assert.Equal(new[] { 1, 2 }, counts);

            // Replacing the served file with an OPML document whose body is empty leaves nothing
            // to import, and LoadXml then returns null.
            File.WriteAllText(Path.Combine(pages, "blog.example", "download", "opml.xml"), "<opml><head/><body/></opml>");
            Assert.Null(new ImportBlogToXml("*.htm").LoadXml());
            server.Stop();
        }
    }
}
