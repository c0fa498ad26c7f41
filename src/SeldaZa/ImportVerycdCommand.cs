/*
 * Holds the menu command that opens the archive import dialog, plus the base class shared by the
 * import-to-XML converters. ImportItemToXml works as a template: LoadXml calls the overridable
 * ReadXml and, only if it returns non-null, calls BuildXml, which leaves its output in strXml.
 * Progress is reported through ImportItemEvent. The command also reads and writes a saved item
 * index in the application's property service.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Resources;

using CyraFen.CyraFenEditor;
using CyraFen.SeldaZa;
using ICSharpCode.Core;
using ICSharpCode.SharpDevelop;
using ICSharpCode.SharpDevelop.Gui;

namespace CyraFen.SeldaZa
{
    public class ImportVerycdCommand : AbstractMenuCommand
    {
        protected string FileType = CyraFenConst.HtmlType;
        protected int Count;

        public override void Run()
        {
            Execute();
        }

        /// <summary>
        /// Needs the CyraFenPad to be present; otherwise it reports an error and opens nothing.
        /// Show is modeless, so Execute returns while the dialog is still open, with verycd.xml
        /// under the default file path as its target file.
        /// </summary>
        public virtual void Execute()
        {
            PadDescriptor cyraFenPad = WorkbenchSingleton.Workbench.GetPad(typeof(CyraFenPad));
            if (cyraFenPad == null)
            {
                string msg = "Open a file firstly.";
                MsgBox.Show(msg,Msg.Error);
 
                return;
            }
            cyraFenPad.BringPadToFront();

            String fileName = CyraFenService.DefaultFilePath + @"\verycd.xml";
            ImportVerycdForm dialog = new ImportVerycdForm(FileType, fileName);
            dialog.Show();
        }

        /// <summary>
        /// The index is stored as a string under the CyraFen properties and defaults to "0"; a
        /// non-numeric stored value makes Convert.ToInt32 throw.
        /// </summary>
        internal static int GetIndexFromSetting()
        {
            ICSharpCode.Core.Properties properties = PropertyService.Get<ICSharpCode.Core.Properties>("CyraFen", new ICSharpCode.Core.Properties());

            return Convert.ToInt32(properties.Get<string>("CyraFen.Verycd.Index", "0"));
        }

        internal static void SaveIndexToSetting(int index)
        {
            ICSharpCode.Core.Properties properties = PropertyService.Get<ICSharpCode.Core.Properties>("CyraFen", new ICSharpCode.Core.Properties());
            properties.Set<string>("CyraFen.Verycd.Index", index.ToString());
        }

        void OnImportItemChange(object Sender, ImportItemEventArgs e)
        {
            string sInfo = "Importing " + e.Count + " - " + e.Item;
            sInfo = "Importing " + e.Item;
            MsgBox.Show(sInfo, Msg.Waiting);

            MsgBox.Show(sInfo, Msg.Information);
            // The count wraps at the bar's Maximum: count 250 with Maximum 100 shows 50. DoEvents
            // lets the bar repaint during a long import on the UI thread.
            CyraFenProgressBar.progressBar.Value = e.Count % CyraFenProgressBar.progressBar.Maximum;
            System.Threading.Thread.Sleep(1);
            Application.DoEvents();
            this.Count = e.Count;
        }   
    }

    public class ImportItemToXml
    {
        protected const String CRLF = "\r\n";

        protected String RecordsetType = CyraFenConst.NormalType;
        protected String Source = "";

        protected XmlDocument xmlDoc = new XmlDocument();
        protected System.String strXml = "";
        protected System.String strDirectoryPath = "";

        public string DirectoryPath
        {
            get
            {
                return strDirectoryPath;
            }
            set
            {
                strDirectoryPath = value;
            }
        }

        protected string xmlSource;

        protected int callEventCount;

        public ImportItemToXml(String fileType)
        {
            RecordsetType = fileType;
        }
        public ImportItemToXml(String fileType, String source)
        {
            RecordsetType = fileType;
            Source = source;
        }

        private ImportItemEventHandler myEventHandler;

        public event ImportItemEventHandler ImportItemEvent
        {
            add
            {
                myEventHandler += value;
            }

            remove
            {
                myEventHandler -= value;
            }
        }

        protected virtual void OnImportItemChange(ImportItemEventArgs e)
        {
            if (myEventHandler != null)
            {
                myEventHandler(this, e);
            }
        }

        /// <summary>
        /// Clears strXml first, so a run whose ReadXml returns null yields null instead of the
        /// previous result. The base ReadXml returns null, so only subclasses produce output.
        /// </summary>
        public string LoadXml()
        {
            strXml = null;

            xmlSource = ReadXml();
            if (xmlSource != null)
            {
                BuildXml();
            }
            return strXml;
        }

        protected virtual string ReadXml()
        {
            return null;
        }

        protected virtual void BuildXml()
        {
        }
    }
}
