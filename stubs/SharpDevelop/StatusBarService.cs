// Stand-in for SharpDevelop's status bar service: writes to the workbench's status bar.
using ICSharpCode.SharpDevelop.Gui;

namespace ICSharpCode.SharpDevelop
{
    public static class StatusBarService
    {
        public static void SetMessage(string message)
        {
            if (WorkbenchSingleton.Workbench != null)
            {
                WorkbenchSingleton.Workbench.StatusLabel.Text = message;
            }
        }
    }
}
