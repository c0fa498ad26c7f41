/*
 * Shared helpers for the UI tests: locating the repository, answering modal forms, clicking menu
 * items, reading the open document, serving copied web pages and making temp folders. The assembly
 * attribute runs tests one at a time. That matters because these helpers touch process-wide state
 * such as Application.OpenForms and WebRequest.DefaultWebProxy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpDevelop.Gui;
using CyraFen.CyraFenEditor;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CyraFen.Tests
{
    /// <summary>Drives the program as its user does: menu clicks, modal forms, the web stand-in.</summary>
    static class Ui
    {
        /// <summary>
        /// Four levels above the test output folder, used to find the stubs and out folders.
        /// </summary>
        public static string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        /// <summary>Runs action; each modal form that opens meanwhile is handed to answer
        /// (OK when none) and closed. Returns the captions of those forms.</summary>
        public static List<string> Answer(Action action, Func<Form, DialogResult> answer = null)
        {
            List<string> seen = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // Iterates over a copy, because setting DialogResult closes the form and changes
                // OpenForms.
                foreach (Form form in new ArrayList(Application.OpenForms))
                {
                    // Skipping forms that already have a result keeps a form from being recorded
                    // twice when a tick comes before it has closed.
                    if (form.Modal && form.DialogResult == DialogResult.None)
                    {
                        seen.Add(form.Text);
                        form.DialogResult = answer == null ? DialogResult.OK : answer(form);
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Stopping in finally means an exception from action cannot leave the timer
                // answering forms in later tests.
                timer.Stop();
            }
            return seen;
        }

        public static void Click(DefaultWorkbench workbench, string text)
        {
            // Only the first top-level menu's drop-down is searched, matching the text exactly; if
            // nothing matches, an ArgumentException carrying the text is thrown.
            foreach (ToolStripItem item in ((ToolStripMenuItem)workbench.MainMenu.Items[0]).DropDownItems)
            {
                if (item.Text == text)
                {
                    item.PerformClick();
                    return;
                }
            }
            throw new ArgumentException(text);
        }

        public static XmlDocument Document(DefaultWorkbench workbench)
        {
            // Reads the XML document held by the CyraFenPad; one test expects null here when an
            // import fails.
            return ((CyraFenPad)workbench.GetPad(typeof(CyraFenPad)).PadContent).CyraFenInterface.CyraFenDocument;
        }

        /// <summary>Starts the web stand-in on a free port over a copy of its pages and
        /// points the program's proxy at it; returns the copy's folder.</summary>
        public static string StartWeb(out WebServer server)
        {
            // A fresh uniquely named copy lets each test edit pages without affecting the source
            // pages.
            string pages = Path.Combine(Path.GetTempPath(), "cyrafen-pages-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(Root, "stubs", "web", "pages"), pages);
            // Port 0 lets the server pick the port, which is then read back from server.Port.
            server = new WebServer(pages, 0);
            // Requests made through the default proxy, whatever their host name, are sent to the
            // local server.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", server.Port);
            return pages;
        }

        /// <summary>
        /// Recursive copy; File.Copy does not overwrite, which is fine here because the target
        /// folder is new.
        /// </summary>
        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public static string TempDir()
        {
            // Each call gets a new GUID-named folder; nothing here deletes it afterwards.
            string dir = Path.Combine(Path.GetTempPath(), "cyrafen-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
