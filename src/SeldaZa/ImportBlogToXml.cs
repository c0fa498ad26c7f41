using System;
using System.Security;
using System.Xml;

using CyraFen.CyraFenEditor;

namespace CyraFen.SeldaZa
{
    public class ImportBlogToXml: ImportItemToXml
    {
        public ImportBlogToXml(string fileType): base(fileType)
        {
            this.RecordsetType = fileType;
        }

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
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(xmlSource);

                XmlNode nodeRss = doc.SelectSingleNode("rss");
                if (nodeRss == null || nodeRss.ChildNodes.Count == 0)
                {
                    strXml = null;
                    return;
                }
                XmlNode node1 = nodeRss.ChildNodes[0];
                if (node1 == null)
                {
                    strXml = null;
                    return;
                }

                strXml = "<?xml version='1.0' ?>" + strXml;
                strXml = strXml + "<" + CyraFenConst.Folder + " " + CyraFenConst.Name + "='RSS 2.0' " + CyraFenConst.Time + "='" + CyraFenUtility.NewTimeId() +
                    "' " + CyraFenConst.Id + "='" + CyraFenUtility.NewTagId() + "' >\r\n";
                XmlNodeList nodeList1 = node1.ChildNodes;

                string folderName=CyraFenConst.CyraFen;
                if (nodeList1.Count > 0)
                {
                    foreach (XmlNode node2 in nodeList1)
                    {
                       
                        if (node2.Name.ToLower() == "title")
                        {
                            folderName = node2.InnerText;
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

                folderName = SecurityElement.Escape(folderName);

                strXml = strXml + "<" + CyraFenConst.Folder + " " + CyraFenConst.Name + "='" + folderName + "' " + CyraFenConst.Time + "='" +
                    CyraFenUtility.NewTimeId() + "' " + CyraFenConst.Id + "='" +CyraFenUtility.NewTagId() + "' >\r\n";
                if (nodeList1.Count > 0)
                {
                    string fileds = "";
                    int lastIndex = nodeList1.Count - 1;
                    int infoIndex = 0;
                    foreach (XmlNode node3 in nodeList1[lastIndex].ChildNodes)
                    {
                        fileds = fileds + node3.Name.ToString();
                        if (infoIndex != nodeList1[lastIndex].ChildNodes.Count - 1)
                            fileds += "|";
                        infoIndex++;
                    }

                    strXml = strXml + "<" + CyraFenConst.Recordset + " " + CyraFenConst.Name + "='" + folderName + "' " + CyraFenConst.Type + "='" + RecordsetType
                        + "' " + CyraFenConst.Time + "='" + CyraFenUtility.NewTimeId() + "' " + CyraFenConst.ColumnList + "='" + fileds
                        + "' " + CyraFenConst.PreviewColumn + "='0' " + CyraFenConst.Id + "='" + CyraFenUtility.NewTagId() + "' >\r\n";

                    foreach (XmlNode nodeItem in nodeList1)
                    {
                        if (nodeItem.Name.ToLower() == "item")
                        {
                            string recordTemp = "";
                            recordTemp = recordTemp + "<" + CyraFenConst.Fields + " " + CyraFenConst.Name + "='0' "+CyraFenConst.Time+"='"+CyraFenUtility.NewTimeId() +"' "+
                                CyraFenConst.Id+"='"+CyraFenUtility.NewTagId()+"'>\r\n";
                            foreach (XmlNode node4 in nodeItem.ChildNodes)
                            {
                                string inner = node4.InnerText;
                                string replace = "";
                                inner = inner.Replace("<br />", replace);
                                inner = inner.Replace("<br/>", replace);
                                inner = inner.Replace("<br>", replace);
                                inner = inner.Replace("<br >", replace);
                                inner = SecurityElement.Escape(inner);

                                recordTemp = recordTemp + "<" + CyraFenConst.Field + " " + CyraFenConst.Name + "='" + node4.Name + "' " + CyraFenConst.Type + "='string'>" + 
                                    inner + "</"+ CyraFenConst.Field+ ">\r\n";
                            }
                            recordTemp = recordTemp + "</"+ CyraFenConst.Fields + ">\r\n";
                            this.strXml = this.strXml + recordTemp;
                            callEventCount++;
                            OnImportItemChange(new ImportItemEventArgs(callEventCount.ToString(),callEventCount));
                        }
                    }
                    strXml = strXml + "    </" + CyraFenConst.Recordset+">\r\n";
                }
                strXml = strXml + "  </" + CyraFenConst.Folder +">\r\n";
                strXml = strXml + "  </" + CyraFenConst.Folder+ ">\r\n";
            }
            catch (XmlException ex)
            {
                MsgBox.Show(ex.Message, Msg.Error);
            } 
            #endregion
        }
    }
}
