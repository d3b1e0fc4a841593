using System;
using System.Drawing;
using System.ServiceModel;
using System.Windows.Forms;

namespace LocalAgentTray
{
    /// <summary>Shows the service's push URL and sends the edited one back on OK.</summary>
    class frmPushUrl : Form
    {
        private TextBox pushUrl = new TextBox { Name = "pushUrl", Left = 105, Top = 10, Width = 350 };

        public frmPushUrl()
        {
            Text = "Edit Push Url";
            Controls.Add(new Label { Text = "Push Url", Left = 10, Top = 13, Width = 90 });
            Controls.Add(pushUrl);
            Button ok = new Button { Text = "OK", Left = 299, Top = 46 };
            ok.Click += Save;
            Button cancel = new Button { Text = "Cancel", Left = 380, Top = 46, DialogResult = DialogResult.Cancel };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(465, 81);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                pushUrl.Text = c.GetPushUrl();
                c.Close();
            }
            catch (FaultException e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message + " --> " + e2.Message + " - " + e2.Reason);
                Close();
            }
            catch (Exception e2)
            {
                MessageBox.Show(e2.Message, "Dienstaufruf fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                System.Console.WriteLine(e2.Message);
                Close();
            }
        }

        void Save(object sender, EventArgs e)
        {
            try
            {
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                c.SetPushUrl(pushUrl.Text);
                c.Close();
                DialogResult = DialogResult.OK;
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
        }
    }
}
