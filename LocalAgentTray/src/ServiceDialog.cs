using System;
using System.Drawing;
using System.ServiceModel;
using System.Windows.Forms;

namespace LocalAgentTray
{
    /// <summary>
    /// What the tray's dialogs share: OK and Cancel below their fields, and their two service calls,
    /// LoadFrom when the dialog opens and SaveTo on OK, each on a client of its own that is closed
    /// after it. A failed call shows the "Dienstaufruf fehlgeschlagen" box as the tray's menu
    /// handlers do; a failed load closes the dialog, a failed save leaves it open.
    /// </summary>
    abstract class ServiceDialog : Form
    {
        protected abstract void LoadFrom(IPCService.IPCServiceClient c);

        protected abstract void SaveTo(IPCService.IPCServiceClient c);

        /// <summary>Adds OK (at okLeft) and Cancel on the line at top and sizes the dialog around them.</summary>
        protected void AddButtons(int okLeft, int top)
        {
            Button ok = new Button { Text = "OK", Left = okLeft, Top = top };
            ok.Click += (sender, e) => { if (Call(SaveTo)) DialogResult = DialogResult.OK; };
            Button cancel = new Button { Text = "Cancel", Left = okLeft + 81, Top = top, DialogResult = DialogResult.Cancel };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(okLeft + 166, top + 35);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!Call(LoadFrom))
                Close();
        }

        private bool Call(Action<IPCService.IPCServiceClient> call)
        {
            try
            {
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                call(c);
                c.Close();
                return true;
            }
            catch (FaultException e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message + " --> " + e2.Message + " - " + e2.Reason);
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message);
            }
            return false;
        }
    }
}
