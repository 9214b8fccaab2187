/*
 * Shows one screen at a time in a filling content panel, switched from a menu, and turns the
 * Controller's progress events into text on a status label and a value on a progress bar. Progress
 * events can arrive from worker threads, so they are passed to the window's thread before any
 * control is touched.
 */
using System.Drawing;
using System.Windows.Forms;
using UIHelpers;
using UIHelpers.Controls;
using UIHelpers.Controls.Utilities;

namespace UIU5
{
    /// <summary>The main window: a menu of screens, the current screen, and a status line fed by the Controller's progress.</summary>
    public class MainForm : Form
    {
        private readonly Panel panelContent = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
        private readonly MenuStrip menu = new MenuStrip();
        private readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ProgressBar progressBar = new ProgressBar { Width = 200, Dock = DockStyle.Right };
        private readonly MainControl mainControl = new MainControl();
        private CustomWinPE customWinPE;

        public MainForm()
        {
            Text = "Universal Imaging Utility " + Controller.Instance.Version;
            ClientSize = new Size(1180, 470);

            menu.Items.Add("Home", null, (sender, e) => Show(mainControl));
            // The Custom Windows PE screen is made on first use and kept in the field, so its tab
            // and choices survive a trip to Home and back.
            menu.Items.Add("Custom Windows PE", null, (sender, e) => Show(customWinPE ?? (customWinPE = new CustomWinPE())));
            menu.Items.Add("Check for Updates", null, (sender, e) => mainControl.CheckForUpdate());
            UI.SetIsBusyDisabledBinding(menu);

            var status = new StatusStrip();
            status.Items.Add(statusLabel);
            var progressHost = new Panel { Dock = DockStyle.Bottom, Height = 22 };
            progressHost.Controls.Add(progressBar);
            UI.SetIsBusyEnabledBinding(progressBar);

            // WinForms docks from the last control in the collection to the first, so the menu
            // takes the top edge, the status strip the bottom, the progress panel the strip above
            // it, and the fill panel what remains.
            Controls.Add(panelContent);
            Controls.Add(progressHost);
            Controls.Add(status);
            Controls.Add(menu);
            MainMenuStrip = menu;

            Controller.Instance.ProgressChanged += (current, total, indeterminate, message) =>
            {
                // BeginInvoke needs a window handle and throws without one, so progress reported
                // before the window exists is dropped.
                if (IsHandleCreated)
                    BeginInvoke((MethodInvoker)(() => ShowProgress(current, total, indeterminate, message)));
            };
            Show(mainControl);
        }

        private void Show(Control screen)
        {
            // Clear only detaches the old screen without disposing it, which lets the same
            // instance be shown again later.
            panelContent.Controls.Clear();
            panelContent.Controls.Add(screen);
        }

        private void ShowProgress(long current, long total, bool indeterminate, string message)
        {
            statusLabel.Text = message;
            progressBar.Style = indeterminate ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
            progressBar.Value = (int)BigBang.Math.Percentage(current, total);
        }
    }
}
