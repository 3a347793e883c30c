// Stand-in for the report, its options and the wizard services of the vendor's report library.
// The report keeps the bytes of the file it loads: nothing is unpacked, decrypted or parsed.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Stimulsoft.Report.Design;
using Stimulsoft.Report.Viewer;

namespace Stimulsoft.Report
{
    public class StiReport
    {
        private byte[] bytes;
        internal readonly List<DataSet> Data = new List<DataSet>();
        internal bool IsDocument;
        internal bool IsRendered;

        public string ReportFile { get; set; } = string.Empty;
        public string ReportName { get; private set; } = "Report";
        public bool IsModified { get; set; }
        public StiStyles Styles { get; } = new StiStyles();

        /// <summary>
        /// What the windows show for the report: its file, or its name when it has no file.
        /// </summary>
        internal string Title => string.IsNullOrEmpty(ReportFile) ? ReportName : ReportFile;

        internal static StiReport Create(string name, byte[] bytes) => new StiReport { ReportName = name, bytes = bytes };

        public static StiReport CreateNewDashboard() => Create("Dashboard", null);

        // A password is taken and not checked.
        public void Load(string path) => Keep(path, false);
        public void LoadPackedReport(string path) => Keep(path, false);
        public void LoadEncryptedReport(string path, string password) => Keep(path, false);
        public void LoadDocument(string path) => Keep(path, true);
        public void LoadPackedDocument(string path) => Keep(path, true);
        public void LoadEncryptedDocument(string path, string password) => Keep(path, true);

        private void Keep(string path, bool isDocument)
        {
            bytes = File.ReadAllBytes(path);
            ReportFile = path;
            ReportName = Path.GetFileNameWithoutExtension(path);
            IsDocument = isDocument;
        }

        /// <summary>
        /// Writes back the loaded bytes, or an empty file when there are none; the library's Save
        /// writes out the report template itself.
        /// </summary>
        public void Save(string path) => File.WriteAllBytes(path, bytes ?? new byte[0]);

        public void RegData(DataSet data) => Data.Add(data);

        /// <summary>
        /// Only sets the flag that the viewer title shows; the library's Render builds the report's
        /// pages.
        /// </summary>
        public void Render() => IsRendered = true;

        public void Show(bool dialog)
        {
            var form = new StiStandInForm
            {
                Text = "Viewer: " + Title + (IsRendered ? "; rendered" : IsDocument ? "; document" : string.Empty),
                ShowInTaskbar = StiOptions.Viewer.Windows.ShowInTaskbar
            };
            form.Controls.Add(new StiViewerControl(this));
            if (dialog)
                form.ShowDialog();
            else
                form.Show();
        }
    }

    public class StiStyles
    {
        internal string File;

        public void Load(string path) => File = path;
    }

    public class StiDashboardNotSupportedException : Exception
    {
    }

    public enum StiDesignerScaleMode
    {
        Auto,
        HighDpi
    }

    public static class StiOptions
    {
        public static class Designer
        {
            public static StiDesignerScaleMode DesignerScale { get; set; }
            public static bool AllowAuthorizeWithLicenseKey { get; set; }
            public static bool ShowDesignerInTaskbar { get; set; }
            public static bool ShowDesignerInStylesMode { get; set; }
            public static string RunSpecificWizardAfterLoad { get; set; }

            public static class Ribbon
            {
                public static bool ShowMainMenuHelp { get; set; }
            }

            public static class MainMenu
            {
                public static Func<byte[], StiReport> ImportActiveReports { get; set; }
                public static Func<byte[], StiReport> ImportComponentOneReports { get; set; }
                public static Func<byte[], StiReport> ImportFastReports { get; set; }
                public static Func<byte[], StiReport> ImportReportSharpShooter { get; set; }
                public static Func<byte[], StiReport> ImportRtf { get; set; }
                public static Func<byte[], StiReport> ImportTelerikReports { get; set; }
                public static Func<byte[], byte[], StiReport> ImportVisualFoxPro { get; set; }
                public static Func<byte[], StiReport> ImportMicrosoftReportingServices { get; set; }
            }
        }

        public static class Viewer
        {
            public static class Windows
            {
                public static bool ShowInTaskbar { get; set; }
            }
        }

        /// <summary>
        /// Sets each option that the XML file names, its elements nested as the classes above:
        /// &lt;StiOptions&gt;&lt;Designer&gt;&lt;AllowAuthorizeWithLicenseKey&gt;true&lt;/AllowAuthorizeWithLicenseKey&gt;...
        /// </summary>
        public static void Load(string path) => Load(typeof(StiOptions), XElement.Load(path));

        private static void Load(Type options, XElement element)
        {
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                var nested = options.GetNestedType(name);
                var property = options.GetProperty(name, BindingFlags.Public | BindingFlags.Static);
                if (nested != null)
                    Load(nested, child);
                else if (property != null)
                    property.SetValue(null, property.PropertyType.IsEnum
                        ? Enum.Parse(property.PropertyType, child.Value)
                        : Convert.ChangeType(child.Value, property.PropertyType, CultureInfo.InvariantCulture));
            }
        }
    }
}

namespace Stimulsoft.Report.Helpers
{
    public static class StiWizardHelper
    {
        // The stand-in designer has no wizard services to register.
        public static void InitServices()
        {
        }
    }
}
