// Stand-in for the windows of the vendor's report designer: each one is a plain window whose
// title is one line saying what it was handed, and which writes that line to standard output
// when it is shown. The designer's only working part is its Import menu.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Stimulsoft.Base;

namespace Stimulsoft.Report.Design
{
    public static class StiDesigner
    {
        public static bool RunInDesignMode { get; set; }
    }

    public class StiStandInForm : Form
    {
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Console.WriteLine(Text);
        }
    }

    public class StiRibbonDesigner : StiStandInForm
    {
        private readonly string cloudReport;
        private readonly bool isStartScreen;

        public StiReport Report { get; private set; }

        public StiRibbonDesigner(StiReport report, string cloudReport, bool isStartScreen)
        {
            Report = report;
            this.cloudReport = cloudReport;
            this.isStartScreen = isStartScreen;
            ShowInTaskbar = StiOptions.Designer.ShowDesignerInTaskbar;

            var import = new ToolStripMenuItem("Import");
            AddImport(import, "ActiveReports", StiOptions.Designer.MainMenu.ImportActiveReports);
            AddImport(import, "ComponentOne", StiOptions.Designer.MainMenu.ImportComponentOneReports);
            AddImport(import, "FastReports", StiOptions.Designer.MainMenu.ImportFastReports);
            AddImport(import, "ReportSharpShooter", StiOptions.Designer.MainMenu.ImportReportSharpShooter);
            AddImport(import, "RTF", StiOptions.Designer.MainMenu.ImportRtf);
            AddImport(import, "Telerik", StiOptions.Designer.MainMenu.ImportTelerikReports);
            var foxPro = StiOptions.Designer.MainMenu.ImportVisualFoxPro;
            if (foxPro != null)
                import.DropDownItems.Add("Visual FoxPro", null, (sender, e) => Import(file =>
                {
                    var memoFile = Path.ChangeExtension(file, "fpt");
                    return foxPro(File.ReadAllBytes(file), File.Exists(memoFile) ? File.ReadAllBytes(memoFile) : null);
                }));
            AddImport(import, "Reporting Services", StiOptions.Designer.MainMenu.ImportMicrosoftReportingServices);

            MainMenuStrip = new MenuStrip();
            MainMenuStrip.Items.Add(import);
            Controls.Add(MainMenuStrip);
            UpdateTitle();
        }

        private void AddImport(ToolStripMenuItem menu, string format, Func<byte[], StiReport> importer)
        {
            if (importer != null)
                menu.DropDownItems.Add(format, null, (sender, e) => Import(file => importer(File.ReadAllBytes(file))));
        }

        /// <summary>
        /// Asks for a file and shows the report that the importer makes of it; a null report
        /// leaves the current one.
        /// </summary>
        private void Import(Func<string, StiReport> importer)
        {
            using (var dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;

                var report = importer(dialog.FileName);
                if (report == null)
                    return;

                Report = report;
                UpdateTitle();
                Console.WriteLine(Text);
            }
        }

        private void UpdateTitle()
        {
            var wizard = StiOptions.Designer.RunSpecificWizardAfterLoad;
            Text = "Designer: " + Report.Title + string.Concat(
                Report.IsModified ? "; modified" : null,
                Report.Data.Count > 0 ? "; data " + string.Join(", ", Report.Data.Select(data => data.DataSetName)) : null,
                Report.Styles.File != null ? "; styles from " + Report.Styles.File : null,
                wizard != null ? "; wizard " + wizard : null,
                StiOptions.Designer.ShowDesignerInStylesMode ? "; styles mode" : null,
                isStartScreen ? "; start screen" : null,
                string.IsNullOrEmpty(cloudReport) ? null : "; cloud report " + cloudReport,
                StiOptions.Designer.AllowAuthorizeWithLicenseKey ? "; license key" : null,
                StiStimulsoftApps.IsDesignerRunFromDesktop ? "; from desktop" : null);
        }
    }

    public class StiStyleDesigner : StiStandInForm
    {
        public bool ShowGetStylesButton { get; set; } = true;

        public StiStyleDesigner(IWin32Window owner, StiReport report)
        {
            Text = "Style designer: " + report.Title;
        }
    }

    public class StiLoadPasswordForm : StiStandInForm
    {
        private readonly TextBox passwordBox = new TextBox { UseSystemPasswordChar = true, Dock = DockStyle.Top };

        public string Password => passwordBox.Text;

        public StiLoadPasswordForm(string file)
        {
            Text = "Password: " + file;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Left };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new System.Drawing.Size(320, 60);
            Controls.AddRange(new Control[] { ok, cancel, passwordBox });
        }
    }
}
