// Stands in for TelbelorLicenseManager.exe, the suite's licence manager that the data installer's
// Finish page opens. It is a plain window saying so; it manages no licences.
using System;
using System.Drawing;
using System.Windows.Forms;

static class LicenseManager
{
    [STAThread]
    static void Main()
    {
        Form form = new Form();
        form.Text = "TelbelorLicenseManager";
        form.ClientSize = new Size(420, 90);
        Label label = new Label();
        label.Dock = DockStyle.Fill;
        label.TextAlign = ContentAlignment.MiddleCenter;
        label.Text = "Stand-in for TelbelorLicenseManager.exe, the licence manager of the suite.\r\nIt is not part of this repository; no licences are managed here.";
        form.Controls.Add(label);
        Application.Run(form);
    }
}
