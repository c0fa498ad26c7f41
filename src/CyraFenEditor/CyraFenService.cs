/*
 * Finds the data folder, backs files up and loads a document into the CyraFen pad. DefaultFilePath
 * creates its folder on every read, so callers can write there at once. OpenCyraFen parses the
 * file before touching the pad, so a load that throws leaves the current tree as it was.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpDevelop.Gui;

namespace CyraFen.CyraFenEditor
{
    /// <summary>
    /// The data folder, the default document and opening a document in the CyraFen pad.
    /// </summary>
    public class CyraFenService
    {
        public static string DefaultFilePath
        {
            get
            {
                // A startup path of /app/bin gives /app/xml.
                string path = Path.GetFullPath(Path.Combine(Application.StartupPath, "..", "xml"));
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string DefaultFileName
        {
            get { return Path.Combine(DefaultFilePath, "cyrafen.xml"); }
        }

        public static void BackupAndDelete(string file)
        {
            if (File.Exists(file))
            {
                // Overwriting keeps only the latest .bak; a file that does not exist is left
                // alone.
                File.Copy(file, file + ".bak", true);
                File.Delete(file);
            }
        }

        public static void OpenCyraFen(string file)
        {
            PadDescriptor pad = WorkbenchSingleton.Workbench.GetPad(typeof(CyraFenPad));
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            ((CyraFenPad)pad.PadContent).CyraFenInterface.CyraFenDocument = doc;
            pad.BringPadToFront();
            MsgBox.Show(file, Msg.Info);
        }
    }
}
