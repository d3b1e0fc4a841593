using System.Windows.Forms;

namespace LocalAgentTray
{
    /// <summary>
    /// Shows the location the service holds and sends it back with the edited fields on OK. The
    /// fields not shown (contactId, contactType, recordTimestamp) go back as they came.
    /// </summary>
    class frmLocation : ServiceDialog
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
            AddButtons(199, 20 + fields.Length * 26);
        }

        protected override void LoadFrom(IPCService.IPCServiceClient c)
        {
            location = c.GetLocation();
            foreach (string f in fields)
                Controls[f].Text = (string)typeof(IPCService.Location).GetProperty(f).GetValue(location);
        }

        protected override void SaveTo(IPCService.IPCServiceClient c)
        {
            foreach (string f in fields)
                typeof(IPCService.Location).GetProperty(f).SetValue(location, Controls[f].Text);
            c.SetLocation(location);
        }
    }
}
