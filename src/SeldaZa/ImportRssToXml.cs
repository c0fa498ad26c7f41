using System;
using System.Data;
using System.Xml;
using System.Text;
using System.Windows.Forms;

using CyraFen.SeldaZa;
using CyraFen.CyraFenEditor;

namespace CyraFen.SeldaZa
{
    /// <summary>
    /// Imports one RSS feed, read from the URL held in Source, into a folder and recordset node.
    /// </summary>
    public class ImportRssToXml : ImportItemToXml
    {
        public ImportRssToXml(string fileType)
            : base(fileType)
        {
            RecordsetType = fileType;

        }
        public ImportRssToXml(string fileType, string source)
            : base(fileType, source)
        {
            RecordsetType = fileType;
            Source = source;
        }

        /// <summary>
        /// Shows a loading notice and hands Source to BuildXml as the URL. An empty Source is still
        /// non-null, so BuildXml runs and the Uri constructor throws into the catch.
        /// </summary>
        protected override string ReadXml()
        {
            String sUrl = Source;

            String sInfo = sUrl + " - Loading...";
            MsgBox.Show(sInfo, Msg.Information);

            return sUrl;
        }

        String StringConvert(string s, string srcEncodeName, string destEncodeName)
        {
            Encoding srcEncoding = Encoding.GetEncoding(srcEncodeName);
            Encoding destEncoding = Encoding.GetEncoding(destEncodeName);
            byte[] srcBytes = new byte[s.Length];
            for (int i = 0; i < s.Length; i++)
            {
                srcBytes[i] = (byte)s[i];
            }
            Byte[] destBytes = Encoding.Convert(srcEncoding, destEncoding, srcBytes);
            String dest = destEncoding.GetString(destBytes);
            return dest;
        }

        protected override void BuildXml()
        {
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                Uri xmlUri = new Uri(xmlSource);

                Raccoom.Xml.RssChannel channel = new Raccoom.Xml.RssChannel(xmlUri);
                channel.Language = System.Globalization.CultureInfo.CurrentCulture;

                String title = channel.Title;
                if (string.IsNullOrEmpty(title))
                {
                    title = "RSS 2.0";
                }

                // Restored here once the channel has loaded; the catch restores it when loading
                // fails.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                XmlNode ndRss = CyraFenUtility.AddFolderNode(xmlDoc, "RSS 2.0");
                XmlNode ndFolder = CyraFenUtility.AddFolderNode(xmlDoc, title);
                ndRss.AppendChild(ndFolder);

                // The seven names and the seven pipe-separated types must stay in the same order
                // and count.
                string columnList = "Category|Title|Description|Author|PubDate|Link|Comments";
                string columnType = CyraFenConst.TextBoxColumnType + "|" + CyraFenConst.TextBoxColumnType + "|" + CyraFenConst.TextBoxColumnType + "|" + CyraFenConst.TextBoxColumnType + "|" + CyraFenConst.TextBoxColumnType + "|"
                                    + CyraFenConst.TextBoxColumnType + "|" + CyraFenConst.TextBoxColumnType;
                string previewColumn = "2";
                XmlNode nodeRs = CyraFenUtility.AddRecordsetNode(xmlDoc, title, RecordsetType, columnList, columnType, previewColumn);
                ndFolder.AppendChild(nodeRs);

                foreach (Raccoom.Xml.RssItem item in channel.Items)
                {
                    // A missing category falls back to the channel title; other missing text
                    // becomes empty so no field node gets null.
                    if (item.Category == null) item.Category = title;
                    if (item.Title == null) item.Title = "";
                    if (item.Description == null) item.Description = "";
                    if (item.Author == null) item.Author = "";
                    if (item.Link == null) item.Link = "";
                    if (item.Comments == null) item.Comments = "";

                    // Items with neither title nor description produce no record and no progress
                    // event.
                    if (item.Title == "" && item.Description == "")
                    {
                        continue;
                    }

                    XmlNode ndFields = CyraFenUtility.AddFieldsNode(xmlDoc, title);
                    nodeRs.AppendChild(ndFields);

                    CyraFenUtility.AddFieldNode(xmlDoc, ndFields, "Category", item.Category);
                    CyraFenUtility.AddFieldNode(xmlDoc, ndFields, "Title", item.Title);
                    CyraFenUtility.AddFieldNode(xmlDoc, ndFields, "Description", item.Description);
                    CyraFenUtility.AddFieldNode(xmlDoc, ndFields, "Author", item.Author);
                    CyraFenUtility.AddFieldNode(xmlDoc, ndFields, "PubDate", item.PubDate.ToString());
                    CyraFenUtility.AddFieldNode(xmlDoc, ndFields, "Link", item.Link);
                    CyraFenUtility.AddFieldNode(xmlDoc, ndFields, "Comments", item.Comments);

                    // Not reset here, so counts continue across repeated LoadXml calls on one
                    // instance.
                    callEventCount++;
                    OnImportItemChange(new ImportItemEventArgs(callEventCount.ToString(), callEventCount));
                }
                // Only reached when nothing threw; after a failure strXml stays null from LoadXml.
                strXml = "<?xml version=\"1.0\" ?>";
                strXml += ndRss.OuterXml;
            }
            catch (System.Exception ex)
            {
                MsgBox.Show(ex.Message, Msg.Waiting);

                CyraFenProgressBar.progressBar.Value = 0;

                MsgBox.Show("${res:MainWindow.StatusBar.ReadyMessage}", Msg.Information);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }
    }
}
