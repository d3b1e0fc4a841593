// The tray icon is a placeholder: Resources/TrayIcon.ico is a blank, transparent 16x16 icon,
// embedded into the assembly (see LocalAgentTray.csproj) and read from there.
namespace LocalAgentTray.Properties
{
    internal class Resources
    {
        internal static System.Drawing.Icon TrayIcon
        {
            get { return new System.Drawing.Icon(typeof(Resources).Assembly.GetManifestResourceStream("LocalAgentTray.TrayIcon.ico")); }
        }
    }
}
