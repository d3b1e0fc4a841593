/*
 * Runs the tray's Windows Forms message loop, on an STA thread, around TrayAppContext.
 */
using System;
using System.Windows.Forms;

namespace LocalAgentTray
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new TrayAppContext());
        }
    }
}
