// Stand-in for the vendor's importers: each returns a new report that holds the bytes it is
// given, named after its format. Nothing is converted.
using System.Linq;

namespace Stimulsoft.Report.Import
{
    public static class StiActiveReportsHelper
    {
        public static StiReport Import(byte[] bytes) => StiReport.Create("ActiveReports", bytes);
    }

    public static class StiComponentOneReportsHelper
    {
        public static StiReport Import(byte[] bytes) => StiReport.Create("ComponentOne", bytes);
    }

    public static class StiFastReportsHelper
    {
        public static StiReport Import(byte[] bytes) => StiReport.Create("FastReports", bytes);
    }

    public static class StiReportSharpShooterHelper
    {
        public static StiReport Import(byte[] bytes) => StiReport.Create("ReportSharpShooter", bytes);
    }

    public static class StiRtfHelper
    {
        public static StiReport Import(byte[] bytes) => StiReport.Create("RTF", bytes);
    }

    public static class StiTelerikReportsHelper
    {
        public static StiReport Import(byte[] bytes) => StiReport.Create("Telerik", bytes);
    }

    public static class StiVisualFoxProHelper
    {
        public static StiReport Import(byte[] dataBytes, byte[] memoBytes) =>
            StiReport.Create("VisualFoxPro", memoBytes == null ? dataBytes : dataBytes.Concat(memoBytes).ToArray());
    }

    public static class StiReportingServicesHelper
    {
        public static StiReport Import(byte[] bytes) => StiReport.Create("ReportingServices", bytes);
    }
}
