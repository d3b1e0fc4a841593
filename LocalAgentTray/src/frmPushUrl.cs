/*
 * Edits the service's push URL in a one-field dialog. ServiceDialog calls LoadFrom when the dialog
 * opens and SaveTo on OK, each with a client of its own.
 */
using System.Windows.Forms;

namespace LocalAgentTray
{
    /// <summary>Shows the service's push URL and sends the edited one back on OK.</summary>
    class frmPushUrl : ServiceDialog
    {
        private TextBox pushUrl = new TextBox { Name = "pushUrl", Left = 105, Top = 10, Width = 350 };

        public frmPushUrl()
        {
            Text = "Edit Push Url";
            Controls.Add(new Label { Text = "Push Url", Left = 10, Top = 13, Width = 90 });
            Controls.Add(pushUrl);
            // Cancel ends at 299 + 81 + 75 = 455, the text box's right edge, using the default
            // button width of 75.
            AddButtons(299, 46);
        }

        protected override void LoadFrom(IPCService.IPCServiceClient c)
        {
            pushUrl.Text = c.GetPushUrl();
        }

        protected override void SaveTo(IPCService.IPCServiceClient c)
        {
            c.SetPushUrl(pushUrl.Text);
        }
    }
}
