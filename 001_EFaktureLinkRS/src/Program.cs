/*
 * Entry point on an STA thread. It runs GlavniMeni.Pokretanje for folders, parameters and
 * licences, then starts the main window's message loop.
 */
using System;
using System.Windows.Forms;

namespace EFaktureLinkRS
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            GlavniMeni.Pokretanje();
            Application.Run(new GlavniMeni());
        }
    }
}
