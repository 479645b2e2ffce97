/*
 * Dialog whose public controls the caller reads after it closes: two date pickers for the period
 * and a drop-down of PIB values. The PIB values are taken from Class1.ListaParametara when the
 * dialog is built. OK and Cancel set the dialog result, and Enter and Escape trigger them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EFaktureLinkRS
{
    // Dijalog za izbor perioda i PIB-a za sinhronizaciju dolaznih faktura
    public class SinhronizacijaOdDo : Form
    {
        public DateTimePicker startDate;
        public DateTimePicker endDate;
        public ComboBox comboPIB;

        public SinhronizacijaOdDo()
        {
            // The list is copied once, in ListaParametara order, so later parameter changes only
            // show in a new dialog. A duplicate PIB appears twice.
            List<string> pibovi = new List<string>();
            foreach (Parametri p in Class1.ListaParametara)
            {
                pibovi.Add(p.PIB);
            }
            startDate = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(80, 12), Width = 150 };
            endDate = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(80, 42), Width = 150 };
            // DropDownList lets the user pick a listed PIB but never type one.
            comboPIB = new ComboBox { DataSource = pibovi, DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 72), Width = 150 };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(80, 110) };
            Button otkazi = new Button { Text = "Otkaži", DialogResult = DialogResult.Cancel, Location = new Point(160, 110) };

            Text = "Sinhronizacija od - do";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(250, 150);
            Controls.Add(new Label { Text = "Od:", Location = new Point(12, 15), AutoSize = true });
            Controls.Add(new Label { Text = "Do:", Location = new Point(12, 45), AutoSize = true });
            Controls.Add(new Label { Text = "PIB:", Location = new Point(12, 75), AutoSize = true });
            Controls.AddRange(new Control[] { startDate, endDate, comboPIB, ok, otkazi });
            AcceptButton = ok;
            CancelButton = otkazi;
        }
    }
}
