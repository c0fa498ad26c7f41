using System;
using System.Windows.Forms;
using System.Xml;

using CyraFen.CyraFenEditor;

namespace CyraFen.SeldaZa
{
    /// <summary>
    /// Imports the VeryCD archive from the saved index on, lists the rows as they
    /// come, saves the XML and the new index and opens the file in the CyraFen pad.
    /// </summary>
    public class ImportVerycdForm : Form
    {
        string fileType;
        string fileName;
        int count;
        Button importButton = new Button();
        ListBox itemList = new ListBox();

        public ImportVerycdForm(string fileType, string fileName)
        {
            this.fileType = fileType;
            this.fileName = fileName;
            Text = "Import VeryCD";
            Width = 500;
            Height = 400;
            importButton.Text = "Import";
            importButton.Dock = DockStyle.Top;
            importButton.Click += new EventHandler(OnImportClick);
            itemList.Dock = DockStyle.Fill;
            Controls.Add(itemList);
            Controls.Add(importButton);
        }

        /// <summary>
        /// Disabled for the whole run because the item handler pumps messages, and a second click
        /// could otherwise start another import. The index is saved only when LoadXml returns XML,
        /// so a failed run resumes from the same archive number next time.
        /// </summary>
        void OnImportClick(object sender, EventArgs e)
        {
            importButton.Enabled = false;
            count = ImportVerycdCommand.GetIndexFromSetting();
            ImportVerycdToXml importer = new ImportVerycdToXml(fileName, fileType, count);
            importer.ImportItemEvent += new ImportItemEventHandler(OnImportItemChange);
            string xml = importer.LoadXml();
            if (xml != null)
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                doc.Save(fileName);
                ImportVerycdCommand.SaveIndexToSetting(count);
                CyraFenService.OpenCyraFen(fileName);
            }
            importButton.Enabled = true;
        }

        void OnImportItemChange(object sender, ImportItemEventArgs e)
        {
            itemList.Items.Add(e.Item);
            itemList.TopIndex = itemList.Items.Count - 1;
            MsgBox.Show("Importing " + e.Item, Msg.Information);
            // Repaints the list between items. The disabled button keeps this from starting the
            // import again.
            Application.DoEvents();
            // items come with their archive number, then the rows are counted again as they are written: keep the highest number
            count = Math.Max(count, e.Count);
        }
    }
}
