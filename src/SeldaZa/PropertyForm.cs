/*
 * Builds a fixed-size dialog with a public property grid filling the window and a row of buttons
 * at the bottom; the buttons only close the form with their DialogResult.
 */
using System;
using System.Windows.Forms;

namespace CyraFen.SeldaZa
{
    /// <summary>
    /// Shows an object's properties for editing, with OK and Cancel.
    /// </summary>
    public class PropertyForm : Form
    {
        public PropertyGrid propertyGrid = new PropertyGrid();

        public PropertyForm()
        {
            Text = "Properties";
            Width = 450;
            Height = 550;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Height = 35;
            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            // With right-to-left flow, the first button added sits rightmost, so Cancel ends up to
            // the right of OK.
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);
            propertyGrid.Dock = DockStyle.Fill;
            Controls.Add(propertyGrid);
            Controls.Add(buttons);
            // Enter and Escape press OK and Cancel, which close the dialog through their
            // DialogResult.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }
    }
}
