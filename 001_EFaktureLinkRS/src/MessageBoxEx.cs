/*
 * Shows a modal message window that closes itself after a timeout. The short overload passes an
 * empty caption to the full one. The full overload builds a form with a label and an OK button,
 * starts a timer once the form is shown, and closes the form on the first tick.
 */
using System.Drawing;

namespace System.Windows.Forms
{
    // Poruka kao MessageBox koja se sama zatvara posle zadatog broja milisekundi (bez user32 poziva).
    public static class MessageBoxEx
    {
        public static DialogResult Show(string text, int timeout)
        {
            return Show(text, "", MessageBoxButtons.OK, MessageBoxIcon.None, timeout);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, int timeout)
        {
            // The form and the timer are both disposed when ShowDialog returns. Timeout must be at
            // least 1, because a smaller Interval throws.
            using (Form poruka = new Form())
            using (Timer tajmer = new Timer { Interval = timeout })
            {
                Label tekst = new Label { Text = text, AutoSize = true, Location = new Point(12, 12) };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
                poruka.Text = caption;
                poruka.FormBorderStyle = FormBorderStyle.FixedDialog;
                poruka.StartPosition = FormStartPosition.CenterScreen;
                poruka.MinimizeBox = false;
                poruka.MaximizeBox = false;
                poruka.Controls.Add(tekst);
                // The window is at least 240 px wide, so a label 100 px wide still gets a 240 px
                // window. The extra 60 px of height leaves room for the button.
                poruka.ClientSize = new Size(Math.Max(tekst.PreferredWidth + 24, 240), tekst.PreferredHeight + 60);
                ok.Location = new Point(poruka.ClientSize.Width - ok.Width - 12, poruka.ClientSize.Height - ok.Height - 10);
                poruka.Controls.Add(ok);
                poruka.AcceptButton = ok;
                tajmer.Tick += (s, e) => { tajmer.Stop(); poruka.Close(); };
                poruka.Shown += (s, e) => tajmer.Start();
                return poruka.ShowDialog();
            }
        }
    }
}
