/*
 * Starts the application's background work and shows a small status window with a tray icon.
 * Pokretanje must run before the window is built: it creates the working folders, loads the
 * parameter lists and checks their licence dates, which other windows such as SinhronizacijaOdDo
 * read later. The constructor builds the controls, then creates a FileInputMonitor for ..\slanje,
 * passing it the current user name and the tray icon. Closing the form hides the icon.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace EFaktureLinkRS
{
    // Glavni prozor: prati folder ..\slanje, ikonica u traci, dugme za dolazne fakture
    public class GlavniMeni : Form
    {
        private NotifyIcon notifyIcon1;
        private Label statusLabel;
        private Button dolazneFaktureButton;
        private FileInputMonitor fileInputMonitor;

        // Pravi foldere koji nedostaju, ucitava parametre i datume licenci
        public static void Pokretanje()
        {
            // Paths are relative to the working directory, which is logged next. CreateDirectory
            // does nothing for folders that exist and also creates missing parents, so repeated
            // starts do no harm.
            foreach (string folder in new[] { "..\\slanje\\out", "..\\arhiva\\izlazni", "..\\arhiva\\ulazni", "..\\parametri", "..\\log", "..\\prihvat", "..\\kljuc", "..\\admin" })
            {
                Directory.CreateDirectory(folder);
            }
            Log.Upis_u_log("Pokretanje programa, radni folder: " + Directory.GetCurrentDirectory(), "START: ");
            // Parameters are loaded before the licence check because GetDates receives the lists
            // that are read right after this call.
            Class1.UcitavanjeParametara();
            Log.Upis_u_log("Provera datuma licenci...", "LICENCE: ");
            Licence.GetDates(Class1.ListaParametara, "", "");
            Licence.GetDates(Class1.ListaOtpParametara, "", "");
            foreach (Parametri p in Class1.ListaParametara)
            {
                Log.Upis_u_log("eFaktura PIB " + p.PIB + " (" + p.Okruzenje + ") licenca do: " + p.LicencaDo, "LICENCE: ");
            }
            foreach (Parametri p in Class1.ListaOtpParametara)
            {
                Log.Upis_u_log("eOtpremnica PIB " + p.PIB + " (" + p.Okruzenje + ") licenca do: " + p.LicencaDo, "LICENCE: ");
            }
        }

        public GlavniMeni()
        {
            notifyIcon1 = new NotifyIcon { Icon = SystemIcons.Application, Text = "eFakture Link RS", Visible = true };
            notifyIcon1.DoubleClick += (s, e) => { Show(); WindowState = FormWindowState.Normal; Activate(); };
            statusLabel = new Label { AutoSize = true, Location = new Point(12, 15) };
            dolazneFaktureButton = new Button { Text = "Dolazne fakture", Location = new Point(12, 45), Size = new Size(140, 30) };
            // Each click opens a new, non-modal DolazneFakture window, and earlier ones stay open.
            dolazneFaktureButton.Click += (s, e) => new DolazneFakture().Show();

            Text = "eFakture Link RS";
            ClientSize = new Size(420, 90);
            Controls.Add(statusLabel);
            Controls.Add(dolazneFaktureButton);

            fileInputMonitor = new FileInputMonitor(Path.Combine("..", "slanje"), Environment.UserName, notifyIcon1);
            statusLabel.Text = "Monitoring foldera ..\\slanje pokrenut.";
            Log.Upis_u_log("Monitoring foldera ..\\slanje pokrenut.", "START: ");
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The icon is hidden before the form closes so it does not remain in the tray once the
            // window is gone.
            notifyIcon1.Visible = false;
            base.OnFormClosed(e);
        }
    }
}
