/*
 * Builds the pad shown in the workbench: a panel holding a tree view that fills it and the shared
 * static progress bar docked at its bottom. Setting CyraFenDocument rebuilds the tree from the
 * XML, with one tree node per element, except that each Fields element becomes a single leaf whose
 * label joins its children's texts.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpDevelop.Gui;

namespace CyraFen.CyraFenEditor
{
    /// <summary>
    /// The CyraFen pad: the open document as a tree, and the progress bar.
    /// </summary>
    public class CyraFenPad : AbstractPadContent
    {
        Panel panel = new Panel();
        CyraFenView view = new CyraFenView();

        public CyraFenPad()
        {
            view.Dock = DockStyle.Fill;
            CyraFenProgressBar.progressBar.Dock = DockStyle.Bottom;
            // The Fill control is added first because WinForms lays out docked controls from the
            // end of the collection backwards: the bar takes the bottom strip, then the view fills
            // what is left.
            panel.Controls.Add(view);
            panel.Controls.Add(CyraFenProgressBar.progressBar);
        }

        public override Control Control
        {
            get { return panel; }
        }

        public CyraFenView CyraFenInterface
        {
            get { return view; }
        }
    }

    /// <summary>
    /// Shows a CyraFen document: folders, recordsets and their rows.
    /// </summary>
    public class CyraFenView : TreeView
    {
        XmlDocument document;

        public XmlDocument CyraFenDocument
        {
            get { return document; }
            set
            {
                document = value;
                // The tree is cleared before the null check, so assigning null empties it; the
                // root's node is expanded so its first level shows.
                Nodes.Clear();
                if (document != null)
                {
                    AddNode(Nodes, document.DocumentElement).Expand();
                }
            }
        }

        TreeNode AddNode(TreeNodeCollection nodes, XmlNode xmlNode)
        {
            // The label is the name attribute when there is one, else the element name: <Folder
            // name="Books"> shows Books, <CyraFen> shows CyraFen.
            string text = xmlNode.Attributes[CyraFenConst.Name] == null ? xmlNode.Name : xmlNode.Attributes[CyraFenConst.Name].Value;
            if (xmlNode.Name == CyraFenConst.Fields)
            {
                // Field values a, b and c give "a | b | c"; the Field elements get no nodes of
                // their own.
                text = "";
                foreach (XmlNode field in xmlNode.ChildNodes)
                {
                    text += (text == "" ? "" : " | ") + field.InnerText;
                }
                return nodes.Add(text);
            }
            TreeNode node = nodes.Add(text);
            foreach (XmlNode child in xmlNode.ChildNodes)
            {
                if (child is XmlElement)
                {
                    AddNode(node.Nodes, child);
                }
            }
            return node;
        }
    }
}
