using System;
using System.Drawing;
using System.ServiceModel;
using System.Windows.Forms;

namespace LocalAgentTray
{
    /// <summary>
    /// Shows the service's ThinAgent sync config (dealer number, master agent id) and sends it back
    /// with the edited values on OK; the sync timestamps go back as they came.
    /// </summary>
    class frmSyncConfig : Form
    {
        private TextBox dealerNo = new TextBox { Name = "dealerNo", Left = 115, Top = 10, Width = 250 };
        private TextBox masterAgentId = new TextBox { Name = "masterAgentId", Left = 115, Top = 36, Width = 250 };
        private IPCService.AmqSyncConfig config;

        public frmSyncConfig()
        {
            Text = "ThinAgent Sync Config";
            Controls.Add(new Label { Text = "Dealer No", Left = 10, Top = 13, Width = 100 });
            Controls.Add(dealerNo);
            Controls.Add(new Label { Text = "Master Agent Id", Left = 10, Top = 39, Width = 100 });
            Controls.Add(masterAgentId);
            Button ok = new Button { Text = "OK", Left = 209, Top = 72 };
            ok.Click += Save;
            Button cancel = new Button { Text = "Cancel", Left = 290, Top = 72, DialogResult = DialogResult.Cancel };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(375, 107);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                config = c.GetSyncConfig();
                c.Close();
                dealerNo.Text = config.dealerNo;
                masterAgentId.Text = config.masterAgentId;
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
                config.dealerNo = dealerNo.Text;
                config.masterAgentId = masterAgentId.Text;
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                c.SetSyncConfig(config);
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
