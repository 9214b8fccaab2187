/*
 * A fixed, always-on-top dialog centred on the screen with one line of text and an OK button,
 * which Enter also presses as the AcceptButton and which closes a modal showing with
 * DialogResult.OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace UIHelpers.Forms
{
    /// <summary>Tells the person at the PC that Classic Mode has completed.</summary>
    public class ClassicModeCompleteForm : Form
    {
        public ClassicModeCompleteForm()
        {
            var label = new Label { Text = "Classic Mode has completed.", AutoSize = true, Location = new Point(20, 20), Font = new Font("Microsoft Sans Serif", 12F) };
            var buttonOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(200, 70) };
            // The Classic Mode test finds this window by its exact title, which the main window's
            // title, ending with a version, does not match.
            Text = "Universal Imaging Utility";
            ClientSize = new Size(290, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            AcceptButton = buttonOK;
            Controls.Add(label);
            Controls.Add(buttonOK);
        }
    }
}
