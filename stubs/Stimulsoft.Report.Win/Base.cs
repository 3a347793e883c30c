// Stand-in for the base services of the vendor's report library: type look-up, error display,
// string helpers, friendly data, the task scheduler and the unsaved-report store. Written from
// what src/StiStart.cs calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Stimulsoft.Base
{
    public static class StiTypeFinder
    {
        public static Type GetType(string typeName) => Type.GetType(typeName, false);
    }

    public static class StiExceptionProvider
    {
        public static void Show(Exception exception) =>
            MessageBox.Show(exception.Message, exception.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public static class StiStimulsoftApps
    {
        public static bool IsDesignerRunFromDesktop { get; set; }
    }

    public static class StiStringExtensions
    {
        public static bool StartsWithInvariantIgnoreCase(this string text, string value) =>
            text.StartsWith(value, StringComparison.InvariantCultureIgnoreCase);

        public static bool EndsWithInvariantIgnoreCase(this string text, string value) =>
            text.EndsWith(value, StringComparison.InvariantCultureIgnoreCase);
    }
}

namespace Stimulsoft.Base.Serializing
{
    public static class StiFriendlyData
    {
        /// <summary>
        /// One data set for each XML file in the folder, named after the file. A bad file throws.
        /// </summary>
        public static List<DataSet> GetFromFolder(string folder) =>
            Directory.GetFiles(folder, "*.xml").OrderBy(file => file).Select(file =>
            {
                var data = new DataSet();
                data.ReadXml(file);
                data.DataSetName = Path.GetFileNameWithoutExtension(file);
                return data;
            }).ToList();
    }
}

namespace Stimulsoft.Base.TaskScheduler
{
    public static class StiTaskSchedulerSettings
    {
        // The stand-in scheduler is built in: there is no assembly to load.
        public static void TryToLoadTaskShedulerAssembly()
        {
        }

        public static void Run(string task) => Console.WriteLine("Scheduler: task " + task);
    }
}

namespace Stimulsoft.Base.Exceptions
{
    public static class StiUnsaveReportRepository
    {
        public static string GetReportPath(string reportName)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnsavedReports");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, reportName + ".mrt");
        }
    }
}
