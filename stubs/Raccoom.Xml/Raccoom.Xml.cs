// Replacement for Raccoom.Xml (not served): reads RSS 2.0 channels and OPML documents
// from http or file URIs; only the members CyraFen calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Raccoom.Xml
{
    public class RssItem
    {
        public string Category, Title, Description, Author, Link, Comments;
        public DateTime PubDate;
    }

    public class RssChannel
    {
        public string Title;
        public CultureInfo Language;
        public List<RssItem> Items = new List<RssItem>();

        public RssChannel(Uri uri)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(uri.AbsoluteUri);
            XmlNode channel = doc.SelectSingleNode("/rss/channel");
            Title = Text(channel, "title");
            foreach (XmlNode node in channel.SelectNodes("item"))
            {
                RssItem item = new RssItem();
                item.Category = Text(node, "category");
                item.Title = Text(node, "title");
                item.Description = Text(node, "description");
                item.Author = Text(node, "author");
                item.Link = Text(node, "link");
                item.Comments = Text(node, "comments");
                DateTime.TryParse(Text(node, "pubDate"), CultureInfo.InvariantCulture, DateTimeStyles.None, out item.PubDate);
                Items.Add(item);
            }
        }

        static string Text(XmlNode parent, string name)
        {
            XmlNode node = parent.SelectSingleNode(name);
            return node == null ? null : node.InnerText;
        }
    }

    public class OpmlOutline
    {
        public string Text, Type, Description, HtmlUrl, XmlUrl;
        public OpmlOutlineCollection Items = new OpmlOutlineCollection();

        internal OpmlOutline(XmlElement element)
        {
            Text = Attribute(element, "text");
            Type = Attribute(element, "type");
            Description = Attribute(element, "description");
            HtmlUrl = Attribute(element, "htmlUrl");
            XmlUrl = Attribute(element, "xmlUrl");
            Items.AddChildren(element);
        }

        static string Attribute(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }
    }

    public class OpmlOutlineCollection : List<OpmlOutline>
    {
        internal void AddChildren(XmlNode parent)
        {
            foreach (XmlNode node in parent.SelectNodes("outline"))
            {
                Add(new OpmlOutline((XmlElement)node));
            }
        }
    }

    public class OpmlHead
    {
        public string Title;
    }

    public class OpmlBody
    {
        public OpmlOutlineCollection Items = new OpmlOutlineCollection();
    }

    public class OpmlDocument
    {
        public OpmlHead Head = new OpmlHead();
        public OpmlBody Body = new OpmlBody();

        public OpmlDocument(Uri uri)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(uri.AbsoluteUri);
            XmlNode title = doc.SelectSingleNode("/opml/head/title");
            Head.Title = title == null ? null : title.InnerText;
            Body.Items.AddChildren(doc.SelectSingleNode("/opml/body"));
        }
    }
}
