// Stand-in for the Windows Forms helpers and the viewer control of the vendor's report library.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Stimulsoft.Report.Win
{
    public static class StiDpiAwarenessHelper
    {
        [DllImport("user32.dll")]
        private static extern bool SetProcessDpiAwarenessContext(IntPtr dpiContext);

        /// <summary>
        /// Makes the process per-monitor DPI aware. Where there is no user32 (Mono on Linux) the
        /// call throws.
        /// </summary>
        public static void SetPerMonitorDpiAware() => SetProcessDpiAwarenessContext(new IntPtr(-4));
    }
}

namespace Stimulsoft.Report.Win.Dashboard
{
    public static class StiDashboardNotSupportedForm
    {
        public static void Run(IWin32Window owner) =>
            MessageBox.Show(owner, "Dashboards are not supported.", "Designer", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }
}

namespace Stimulsoft.Report.Viewer
{
    public class StiViewerControl : Label
    {
        public StiViewerControl(StiReport report)
        {
            Text = report.Title;
            Dock = DockStyle.Fill;
        }
    }
}
