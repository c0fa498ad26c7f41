/*
 * Imports an OPML outline document, read from the URI in Source, into the editor's folder and
 * recordset XML. The base LoadXml calls ReadXml, which just announces and returns Source, and then
 * calls BuildXml. BuildXml parses the OPML and passes each group of outlines to
 * CreateFolderContent. That method adds one folder with a five-column recordset per group and
 * leaves the serialized tree in strXml.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using CyraFen.SeldaZa;
using CyraFen.CyraFenEditor;

using Raccoom.Xml;

namespace CyraFen.SeldaZa
{
    public class ImportOpmlToXml : ImportItemToXml
    {
        public ImportOpmlToXml(string fileType)
            : base(fileType)
        {
            RecordsetType = fileType;

        }
        public ImportOpmlToXml(string fileType, string source)
            : base(fileType, source)
        {
            RecordsetType = fileType;
            Source = source;
        }

        /// <summary>
        /// The returned Source becomes xmlSource, which BuildXml parses as a URI.
        /// </summary>
        protected override string ReadXml()
        {
            String sUrl = Source;

            String sInfo = sUrl + " - Loading...";
            MsgBox.Show(sInfo, Msg.Information);

            return sUrl;
        }

        protected override void BuildXml()
        {
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                Uri opmlUri = new Uri(xmlSource);

                Raccoom.Xml.OpmlDocument opml = new Raccoom.Xml.OpmlDocument(opmlUri);

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                string title = opml.Head.Title;
                if (string.IsNullOrEmpty(title))
                {
                    title = "OPML";
                }

                XmlNode ndOpml = CyraFenUtility.AddFolderNode(xmlDoc, "OPML");

                // Layout is judged by the first top-level outline only. Example: if outline A has
                // children and outline B has none, the document counts as multi-level, so A
                // becomes a folder of its children and B adds nothing. If A had no children, all
                // top-level outlines would be rows of one folder named after the head title.
                bool isMultiLevel = false;
                if (opml.Body.Items != null && opml.Body.Items.Count > 0 &&
                    opml.Body.Items[0].Items != null && opml.Body.Items[0].Items.Count > 0)
                {
                    isMultiLevel = true;
                }

                if (!isMultiLevel)
                {
                    CreateFolderContent(ndOpml, title, opml.Body.Items);
                }
                else
                {
                    foreach (OpmlOutline outline in opml.Body.Items)
                    {
                        CreateFolderContent(ndOpml, outline.Text, outline.Items);
                    }
                }



            }
            catch (System.Xml.XmlException ex)
            {
                // Only XML parse errors are caught here; the cursor is reset because the error may
                // come while the document loads under the wait cursor.
                MsgBox.Show(ex.Message, Msg.Waiting);

                CyraFenProgressBar.progressBar.Value = 0;

                MsgBox.Show("${res:MainWindow.StatusBar.ReadyMessage}", Msg.Information);
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// An empty list returns at once, adding no folder and leaving strXml unchanged.
        /// </summary>
        private void CreateFolderContent(XmlNode xmlNode, String sFolderTitle, OpmlOutlineCollection collection)
        {
            if (collection.Count == 0)
            {
                return;
            }

            XmlNode ndFolder = CyraFenUtility.AddFolderNode(xmlDoc, sFolderTitle);
            xmlNode.AppendChild(ndFolder);

            string columnList = "Type|Text|Description|HtmlUrl|XmlUrl";
            string columnType = CyraFenConst.TextBoxColumnType + "|" + CyraFenConst.TextBoxColumnType + "|" + CyraFenConst.TextBoxColumnType + "|" + CyraFenConst.TextBoxColumnType + "|" + CyraFenConst.TextBoxColumnType;
            string previewColumn = "3";
            XmlNode nodeRs = CyraFenUtility.AddRecordsetNode(xmlDoc, sFolderTitle, RecordsetType, columnList, columnType, previewColumn);
            ndFolder.AppendChild(nodeRs);

            foreach (Raccoom.Xml.OpmlOutline item in collection)
            {
                XmlNode ndFields = CyraFenUtility.AddFieldsNode(xmlDoc, "OPML");
                nodeRs.AppendChild(ndFields);

                // Nulls are replaced on the outline objects themselves, so each row gets all five
                // fields in column order.
                if (item.Type == null) item.Type = "";
                if (item.Text == null) item.Text = "";
                if (item.Description == null) item.Description = "";
                if (item.HtmlUrl == null) item.HtmlUrl = "";
                if (item.XmlUrl == null) item.XmlUrl = "";


                CyraFenUtility.AddFieldNode(xmlDoc, ndFields, "Type", item.Type);
                CyraFenUtility.AddFieldNode(xmlDoc, ndFields, "Text", item.Text);
                CyraFenUtility.AddFieldNode(xmlDoc, ndFields, "Description", item.Description);
                CyraFenUtility.AddFieldNode(xmlDoc, ndFields, "HtmlUrl", item.HtmlUrl);
                CyraFenUtility.AddFieldNode(xmlDoc, ndFields, "XmlUrl", item.XmlUrl);

                // Not reset here, so the count keeps rising across folders.
                callEventCount++;
                OnImportItemChange(new ImportItemEventArgs(callEventCount.ToString(), callEventCount));
            }

            // xmlNode keeps every folder appended so far, so the text written after the last
            // non-empty list holds them all.
            strXml = "<?xml version=\"1.0\" ?>";
            strXml += xmlNode.OuterXml;
        }
    }
}
