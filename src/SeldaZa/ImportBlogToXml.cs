/*
 * Downloads RSS text over HTTP and turns its rss/channel structure into the application's own
 * nested folder, recordset and fields XML, built up as a string. ReadXml returns the downloaded
 * text unchanged. BuildXml parses the text held in xmlSource and appends its output to strXml. For
 * each item it writes, BuildXml raises OnImportItemChange with the running callEventCount.
 */
using System;
using System.Security;
using System.Xml;

using CyraFen.CyraFenEditor;

namespace CyraFen.SeldaZa
{
    public class ImportBlogToXml: ImportItemToXml
    {
        /// <summary>
        /// RecordsetType is later written into the recordset's type attribute by BuildXml.
        /// </summary>
        public ImportBlogToXml(string fileType): base(fileType)
        {
            this.RecordsetType = fileType;
        }

        /// <summary>
        /// The URL is shown as a status message before the download, and the ready message is shown
        /// after it.
        /// </summary>
        protected override string ReadXml()
        {
            string url = "http://blog.example/download/opml.xml";
            MsgBox.Show(url, Msg.Say);
            string txtXml = WebRequestGetAsync.Execute(url);
            MsgBox.Show("${res:MainWindow.StatusBar.ReadyMessage}", Msg.Say);
            return txtXml;
        }

        protected override void BuildXml()
        {
            #region

            XmlDocument doc = new XmlDocument();
            // A null XmlResolver stops LoadXml from resolving external DTDs or entities.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(xmlSource);

                XmlNode nodeRss = doc.SelectSingleNode("rss");
                // If there is no rss root, or the root has no children, strXml becomes null and
                // nothing is built.
                if (nodeRss == null || nodeRss.ChildNodes.Count == 0)
                {
                    strXml = null;
                    return;
                }
                // The first child of rss is treated as the channel.
                XmlNode nodeChannel = nodeRss.ChildNodes[0];
                if (nodeChannel == null)
                {
                    strXml = null;
                    return;
                }

                strXml = "<?xml version='1.0' ?>" + strXml;
                // The outer folder is always named 'RSS 2.0'. Each element gets a fresh time id
                // and tag id.
                strXml = strXml + "<" + CyraFenConst.Folder + " " + CyraFenConst.Name + "='RSS 2.0' " + CyraFenConst.Time + "='" + CyraFenUtility.NewTimeId() +
                    "' " + CyraFenConst.Id + "='" + CyraFenUtility.NewTagId() + "' >\r\n";
                XmlNodeList channelNodes = nodeChannel.ChildNodes;

                string folderName=CyraFenConst.CyraFen;
                if (channelNodes.Count > 0)
                {
                    // The folder name comes from the first title child only. An empty title falls
                    // back to CyraFenConst.CyraFen.
                    foreach (XmlNode nodeChannelChild in channelNodes)
                    {
                       
                        if (nodeChannelChild.Name.ToLower() == "title")
                        {
                            folderName = nodeChannelChild.InnerText;
                            if (string.IsNullOrEmpty(folderName))
                            {
                                folderName = CyraFenConst.CyraFen;
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }

                // Attribute values are quoted with single quotes, so the name is escaped first.
                // For example, "A & B's" becomes "A &amp; B&apos;s".
                folderName = SecurityElement.Escape(folderName);

                strXml = strXml + "<" + CyraFenConst.Folder + " " + CyraFenConst.Name + "='" + folderName + "' " + CyraFenConst.Time + "='" +
                    CyraFenUtility.NewTimeId() + "' " + CyraFenConst.Id + "='" +CyraFenUtility.NewTagId() + "' >\r\n";
                if (channelNodes.Count > 0)
                {
                    string fields = "";
                    // The column list is made from the child names of the channel's last child,
                    // joined by '|' with no trailing bar. For example, children title, link and
                    // description give "title|link|description".
                    int lastIndex = channelNodes.Count - 1;
                    int infoIndex = 0;
                    foreach (XmlNode nodeColumn in channelNodes[lastIndex].ChildNodes)
                    {
                        fields = fields + nodeColumn.Name;
                        if (infoIndex != channelNodes[lastIndex].ChildNodes.Count - 1)
                            fields += "|";
                        infoIndex++;
                    }

                    strXml = strXml + "<" + CyraFenConst.Recordset + " " + CyraFenConst.Name + "='" + folderName + "' " + CyraFenConst.Type + "='" + RecordsetType
                        + "' " + CyraFenConst.Time + "='" + CyraFenUtility.NewTimeId() + "' " + CyraFenConst.ColumnList + "='" + fields
                        + "' " + CyraFenConst.PreviewColumn + "='0' " + CyraFenConst.Id + "='" + CyraFenUtility.NewTagId() + "' >\r\n";

                    // Only children named item (case-insensitive) become records. Each record is a
                    // Fields element with name '0'.
                    foreach (XmlNode nodeItem in channelNodes)
                    {
                        if (nodeItem.Name.ToLower() == "item")
                        {
                            string recordTemp = "";
                            recordTemp = recordTemp + "<" + CyraFenConst.Fields + " " + CyraFenConst.Name + "='0' "+CyraFenConst.Time+"='"+CyraFenUtility.NewTimeId() +"' "+
                                CyraFenConst.Id+"='"+CyraFenUtility.NewTagId()+"'>\r\n";
                            foreach (XmlNode nodeField in nodeItem.ChildNodes)
                            {
                                string inner = nodeField.InnerText;
                                string replace = "";
                                // Line-break tags in the text are removed before escaping, so they
                                // do not appear as escaped text. Any other markup is escaped.
                                inner = inner.Replace("<br />", replace);
                                inner = inner.Replace("<br/>", replace);
                                inner = inner.Replace("<br>", replace);
                                inner = inner.Replace("<br >", replace);
                                inner = SecurityElement.Escape(inner);

                                // Each field takes its element name from the source node, and its
                                // type is always string.
                                recordTemp = recordTemp + "<" + CyraFenConst.Field + " " + CyraFenConst.Name + "='" + nodeField.Name + "' " + CyraFenConst.Type + "='string'>" + 
                                    inner + "</"+ CyraFenConst.Field+ ">\r\n";
                            }
                            recordTemp = recordTemp + "</"+ CyraFenConst.Fields + ">\r\n";
                            this.strXml = this.strXml + recordTemp;
                            // The counter is passed both as text and as a number to the change
                            // event.
                            callEventCount++;
                            OnImportItemChange(new ImportItemEventArgs(callEventCount.ToString(),callEventCount));
                        }
                    }
                    strXml = strXml + "    </" + CyraFenConst.Recordset+">\r\n";
                }
                // These two closing Folder tags match the two Folder elements opened above.
                strXml = strXml + "  </" + CyraFenConst.Folder +">\r\n";
                strXml = strXml + "  </" + CyraFenConst.Folder+ ">\r\n";
            }
            catch (XmlException ex)
            {
                // An XmlException is only shown in a message box, and strXml keeps whatever was
                // appended before the failure.
                MsgBox.Show(ex.Message, Msg.Error);
            } 
            #endregion
        }
    }
}
