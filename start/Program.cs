// The host's part of CyraFen: the stand-in workbench with the CyraFen pad and the
// commands in its menu; files named on the command line are opened in the pad.
using System;
using System.Windows.Forms;
using ICSharpCode.Core;
using ICSharpCode.SharpDevelop.Gui;
using CyraFen.CyraFenEditor;
using CyraFen.SeldaZa;

namespace CyraFen
{
    public static class Program
    {
        public static DefaultWorkbench CreateWorkbench(string[] files)
        {
            DefaultWorkbench workbench = new DefaultWorkbench();
            WorkbenchSingleton.Workbench = workbench;
            // reading the data folder creates it: the PDF export writes there before any import has run
            _ = CyraFenService.DefaultFilePath;
            workbench.AddPad(new PadDescriptor(typeof(CyraFenPad), "CyraFen"));

            ToolStripMenuItem menu = new ToolStripMenuItem("File");
            AddCommand(menu, "Import VeryCD", new ImportVerycdCommand());
            AddCommand(menu, "Import Calendar", new ImportCalendarCommand());
            AddCommand(menu, "Import Account", new ImportAccountCommand());
            AddCommand(menu, "Export PDF", new ExportPdfCommand());
            workbench.MainMenu.Items.Add(menu);

            foreach (string file in files)
            {
                CyraFenService.OpenCyraFen(file);
            }
            return workbench;
        }

        static void AddCommand(ToolStripMenuItem menu, string text, AbstractMenuCommand command)
        {
            menu.DropDownItems.Add(text, null, delegate { command.Run(); });
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(CreateWorkbench(args));
        }
    }
}
