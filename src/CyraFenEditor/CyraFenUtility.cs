/*
 * Creates the elements of a CyraFen document. Folder, Recordset and Fields elements go through
 * NewNode, which gives each a name, a time stamp and a random id. A Field gets a name, the type
 * "string" and its value as text. Only AddFieldNode attaches its element, to the Fields node it is
 * given; every other method returns its element unattached.
 */
using System;
using System.Xml;

namespace CyraFen.CyraFenEditor
{
    /// <summary>
    /// Builds the nodes of a CyraFen document; the caller appends them.
    /// </summary>
    public class CyraFenUtility
    {
        public static string NewTimeId()
        {
            // Seventeen digits, from the year down to milliseconds. Nodes made within the same
            // millisecond share a time, so it does not tell them apart; the id from NewTagId does,
            // as a 32-digit hex GUID without dashes.
            return DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }

        public static string NewTagId()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static XmlNode AddFolderNode(XmlDocument doc, string name)
        {
            return NewNode(doc, CyraFenConst.Folder, name);
        }

        public static XmlNode AddRecordsetNode(XmlDocument doc, string name, string type, string columnList, string columnTypeList, string previewColumn)
        {
            XmlElement node = NewNode(doc, CyraFenConst.Recordset, name);
            node.SetAttribute(CyraFenConst.Type, type);
            node.SetAttribute(CyraFenConst.ColumnList, columnList);
            node.SetAttribute("columntypelist", columnTypeList);
            node.SetAttribute(CyraFenConst.PreviewColumn, previewColumn);
            return node;
        }

        public static XmlNode AddFieldsNode(XmlDocument doc, string name)
        {
            return NewNode(doc, CyraFenConst.Fields, name);
        }

        public static XmlNode AddFieldNode(XmlDocument doc, XmlNode fieldsNode, string name, string value)
        {
            XmlElement node = doc.CreateElement(CyraFenConst.Field);
            node.SetAttribute(CyraFenConst.Name, name);
            node.SetAttribute(CyraFenConst.Type, "string");
            node.InnerText = value;
            fieldsNode.AppendChild(node);
            return node;
        }

        static XmlElement NewNode(XmlDocument doc, string element, string name)
        {
            XmlElement node = doc.CreateElement(element);
            node.SetAttribute(CyraFenConst.Name, name);
            node.SetAttribute(CyraFenConst.Time, NewTimeId());
            node.SetAttribute(CyraFenConst.Id, NewTagId());
            return node;
        }
    }
}
