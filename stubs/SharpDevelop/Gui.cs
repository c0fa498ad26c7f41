// Stand-in for the SharpDevelop workbench (ICSharpCode.SharpDevelop.Gui): a main window
// with a menu, a status bar and a pad area; only the members CyraFen and its start call.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ICSharpCode.Core;

namespace ICSharpCode.SharpDevelop.Gui
{
    public abstract class AbstractPadContent
    {
        public abstract Control Control { get; }
    }

    public class PadDescriptor
    {
        Type padType;
        AbstractPadContent padContent;

        public PadDescriptor(Type padType, string title)
        {
            this.padType = padType;
            Title = title;
        }

        public string Title { get; private set; }

        public Type PadType
        {
            get { return padType; }
        }

        public AbstractPadContent PadContent
        {
            get
            {
                if (padContent == null)
                {
                    padContent = (AbstractPadContent)Activator.CreateInstance(padType);
                }
                return padContent;
            }
        }

        public void BringPadToFront()
        {
            WorkbenchSingleton.Workbench.ShowPad(this);
        }
    }

    public class DefaultWorkbench : Form
    {
        List<PadDescriptor> pads = new List<PadDescriptor>();
        TabControl padArea = new TabControl();

        public MenuStrip MainMenu { get; private set; }
        public ToolStripStatusLabel StatusLabel { get; private set; }

        public DefaultWorkbench()
        {
            PropertyService.Load();
            Text = "CyraFen";
            Width = 800;
            Height = 600;
            padArea.Dock = DockStyle.Fill;
            StatusStrip statusStrip = new StatusStrip();
            StatusLabel = new ToolStripStatusLabel();
            statusStrip.Items.Add(StatusLabel);
            MainMenu = new MenuStrip();
            Controls.Add(padArea);
            Controls.Add(statusStrip);
            Controls.Add(MainMenu);
            MainMenuStrip = MainMenu;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            PropertyService.Save();
            base.OnFormClosed(e);
        }

        public void AddPad(PadDescriptor pad)
        {
            pads.Add(pad);
            ShowPad(pad);
        }

        public PadDescriptor GetPad(Type type)
        {
            return pads.Find(delegate(PadDescriptor pad) { return pad.PadType == type; });
        }

        public void ShowPad(PadDescriptor pad)
        {
            foreach (TabPage page in padArea.TabPages)
            {
                if (page.Tag == pad)
                {
                    padArea.SelectedTab = page;
                    return;
                }
            }
            TabPage newPage = new TabPage(pad.Title);
            newPage.Tag = pad;
            pad.PadContent.Control.Dock = DockStyle.Fill;
            newPage.Controls.Add(pad.PadContent.Control);
            padArea.TabPages.Add(newPage);
            padArea.SelectedTab = newPage;
        }
    }

    public static class WorkbenchSingleton
    {
        public static DefaultWorkbench Workbench { get; set; }
    }
}
