using System;
using System.Drawing;
using System.ServiceModel;
using System.Windows.Forms;

namespace LocalAgentTray
{
    /// <summary>
    /// Shows the location the service holds and sends it back with the edited fields on OK. The
    /// fields not shown (contactId, contactType, recordTimestamp) go back as they came.
    /// </summary>
    class frmLocation : Form
    {
        private static readonly string[] fields = { "contactNo", "title", "name1", "name2", "company", "street", "postalCode", "city", "region", "country", "phone", "mobile", "fax", "mail" };
        private IPCService.Location location;

        public frmLocation()
        {
            Text = "Edit Location";
            for (int i = 0; i < fields.Length; i++)
            {
                Controls.Add(new Label { Text = fields[i], Left = 10, Top = 13 + i * 26, Width = 90 });
                Controls.Add(new TextBox { Name = fields[i], Left = 105, Top = 10 + i * 26, Width = 250 });
            }
            int y = 20 + fields.Length * 26;
            Button ok = new Button { Text = "OK", Left = 199, Top = y };
            ok.Click += Save;
            Button cancel = new Button { Text = "Cancel", Left = 280, Top = y, DialogResult = DialogResult.Cancel };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(365, y + 35);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            try
            {
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                location = c.GetLocation();
                c.Close();
                foreach (string f in fields)
                    Controls[f].Text = (string)typeof(IPCService.Location).GetProperty(f).GetValue(location);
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
                foreach (string f in fields)
                    typeof(IPCService.Location).GetProperty(f).SetValue(location, Controls[f].Text);
                IPCService.IPCServiceClient c = new IPCService.IPCServiceClient();
                c.SetLocation(location);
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
