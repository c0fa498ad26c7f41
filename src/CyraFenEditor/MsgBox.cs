using System;
using System.Windows.Forms;
using ICSharpCode.SharpDevelop;
using ICSharpCode.SharpDevelop.Gui;

namespace CyraFen.CyraFenEditor
{
    /// <summary>
    /// Kinds of message: Error, err, warn and info open a box; Information, Say,
    /// Waiting and Warning go to the status bar; Info goes to the workbench title.
    /// </summary>
    public enum Msg
    {
        Error, err, warn, info, Information, Say, Waiting, Warning, Info
    }

    public class MsgBox
    {
        public static void Show(string text, Msg kind)
        {
            switch (kind)
            {
                case Msg.Error:
                case Msg.err:
                    MessageBox.Show(text, "CyraFen", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case Msg.warn:
                    MessageBox.Show(text, "CyraFen", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
                case Msg.info:
                    MessageBox.Show(text, "CyraFen", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case Msg.Info:
                    if (WorkbenchSingleton.Workbench != null)
                    {
                        WorkbenchSingleton.Workbench.Text = "CyraFen - " + text;
                    }
                    break;
                default:
                    StatusBarService.SetMessage(text);
                    break;
            }
        }
    }
}
