using System.Windows.Forms;

namespace LocalAgentTray
{
    /// <summary>
    /// Shows the service's ThinAgent sync config (dealer number, master agent id) and sends it back
    /// with the edited values on OK; the sync timestamps go back as they came.
    /// </summary>
    class frmSyncConfig : ServiceDialog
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
            AddButtons(209, 72);
        }

        protected override void LoadFrom(IPCService.IPCServiceClient c)
        {
            config = c.GetSyncConfig();
            dealerNo.Text = config.dealerNo;
            masterAgentId.Text = config.masterAgentId;
        }

        protected override void SaveTo(IPCService.IPCServiceClient c)
        {
            config.dealerNo = dealerNo.Text;
            config.masterAgentId = masterAgentId.Text;
            c.SetSyncConfig(config);
        }
    }
}
