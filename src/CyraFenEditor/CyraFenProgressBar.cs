/*
 * Drives the single static progress bar during long work: Start resets and shows it, SetProgress
 * steps it and posts a status message, and End sets it back to 0 but leaves it visible.
 */
using System;
using System.Windows.Forms;
using ICSharpCode.SharpDevelop;

namespace CyraFen.CyraFenEditor
{
    /// <summary>
    /// The progress bar shown in the CyraFen pad.
    /// </summary>
    public class CyraFenProgressBar
    {
        public static ProgressBar progressBar = new ProgressBar();

        public static void Start()
        {
            progressBar.Value = 0;
            progressBar.Visible = true;
        }

        public static void SetProgress(string text)
        {
            // The value wraps to 0 at Maximum, so the bar cycles instead of showing real progress;
            // DoEvents repaints during the loop.
            progressBar.Value = (progressBar.Value + 1) % progressBar.Maximum;
            StatusBarService.SetMessage(text);
            Application.DoEvents();
        }

        public static void End(string text)
        {
            progressBar.Value = 0;
            StatusBarService.SetMessage(text);
        }
    }
}
