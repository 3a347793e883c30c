/*
 * Starts Designer.exe under mono in a fresh temporary folder of sample files and compares the
 * first line it prints with the expected window title or scheduler line. MakeFolder builds the
 * folder, and Run returns that line, killing the process afterwards unless it has already ended.
 * The last test instead runs the program's import setup in this process through reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Stimulsoft.Report;
using Xunit;

namespace Designer.Tests
{
    /// <summary>
    /// Starts Designer.exe with mono as a user does, in a folder of small files, and reads the
    /// first line that its window (or the scheduler) prints.
    /// </summary>
    public class StiStartTests
    {
        private const string Wizards = "Stimulsoft.Report.Design.Wizards.";

        /// <summary>
        /// The top-level files only need the extensions the cases name. The bad folder holds a good
        /// customers.xml and an orders.xml that is cut off, so reading that folder in sorted order
        /// fails on its second file.
        /// </summary>
        private static string MakeFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            Directory.CreateDirectory(Path.Combine(folder, "bad"));
            foreach (var file in new[] { "a.mrt", "a.mrz", "a.mrx", "a.mdc", "a.mdz", "a.mdx", "a.sts", "a.txt" })
                File.WriteAllText(Path.Combine(folder, file), file);
            File.WriteAllText(Path.Combine(folder, "data", "customers.xml"), "<customers><customer><id>1</id></customer></customers>");
            File.WriteAllText(Path.Combine(folder, "data", "orders.xml"), "<orders><order><id>2</id></order></orders>");
            File.WriteAllText(Path.Combine(folder, "bad", "customers.xml"), "<customers><customer><id>1</id></customer></customers>");
            File.WriteAllText(Path.Combine(folder, "bad", "orders.xml"), "<orders><order>");
            return folder;
        }

        /// <summary>
        /// Args follow the quoted Designer.exe path unquoted, so "a.mrt -sd" arrives as two
        /// arguments, and relative names resolve against folder as the working directory. With
        /// endsByItself, the process must also exit within 30 seconds of printing.
        /// </summary>
        private static string Run(string folder, string args, bool endsByItself = false)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Designer.exe") + "\" " + args)
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                try
                {
                    // Only the first line is read, since the window that prints it stays open;
                    // mono gets 60 seconds to start and show it.
                    var line = process.StandardOutput.ReadLineAsync();
                    Assert.True(line.Wait(TimeSpan.FromSeconds(60)), "no line printed");
                    if (endsByItself)
                        Assert.True(process.WaitForExit(30000), "the process did not end");
                    return line.Result;
                }
                finally
                {
                    // This also runs when an assertion throws, so no failed case leaves a window
                    // open.
                    if (!process.HasExited)
                        process.Kill();
                }
            }
        }

        /// <summary>
        /// Expected titles list the window kind, then the report's file or name, then each part the
        /// arguments turned on. Customers comes before orders because the files are read in sorted
        /// order. The -data=bad case expects no data part, so one bad file must not stop the
        /// designer from opening.
        /// </summary>
        [Theory]
        [InlineData("", "Designer: Report; start screen")]
        [InlineData("-startscreen=false", "Designer: Report")]
        [InlineData("-lkey", "Designer: Report; start screen; license key")]
        [InlineData("-rundesktop", "Designer: Report; start screen; from desktop")]
        [InlineData("a.mrt", "Designer: a.mrt; start screen")]
        [InlineData("a.mrz", "Designer: a.mrz; start screen")]
        [InlineData("a.mrx", "Password: a.mrx")]
        [InlineData("a.mdc", "Viewer: a.mdc; document")]
        [InlineData("a.mdz", "Viewer: a.mdz; document")]
        [InlineData("a.mdx", "Password: a.mdx")]
        [InlineData("a.sts", "Designer: a.mrt; styles from a.sts; styles mode; start screen")]
        [InlineData("a.mrt -sd", "Style designer: a.mrt")]
        [InlineData("a.mrt -run", "Viewer: a.mrt; rendered")]
        [InlineData("missing.mrt a.txt", "Designer: Report; start screen")]
        [InlineData("-runwizard=blank a.mdc", "Designer: a.mdc; start screen")]
        [InlineData("-runwizard=unknown", "Designer: Report; start screen")]
        [InlineData("-runwizard=standard", "Designer: Report; wizard " + Wizards + "StiStandardWizardService; start screen")]
        [InlineData("-runwizard=masterdetail", "Designer: Report; wizard " + Wizards + "StiMasterDetailWizardService; start screen")]
        [InlineData("-runwizard=label", "Designer: Report; wizard " + Wizards + "StiLabelWizardService; start screen")]
        [InlineData("-runwizard=crosstab", "Designer: Report; wizard " + Wizards + "StiCrossTabWizardService; start screen")]
        [InlineData("-runwizard=chart", "Designer: Report; wizard " + Wizards + "StiChartWizardService; start screen")]
        [InlineData("a.mrt -runwizard=blankdashboard", "Designer: Dashboard; wizard " + Wizards + "StiBlankDashboardWizardService; start screen")]
        [InlineData("-data=data", "Designer: Report; data customers, orders; start screen")]
        [InlineData("-data=missing", "Designer: Report; start screen")]
        [InlineData("-data=bad", "Designer: Report; start screen")]
        [InlineData("-cloudreport42", "Designer: Report; start screen; cloud report 42")]
        public void CommandLineOpensTheWindowItNames(string args, string line)
        {
            Assert.Equal(line, Run(MakeFolder(), args));
        }

        [Fact]
        public void OptionsFileInTheWorkingFolderIsLoaded()
        {
            var folder = MakeFolder();
            File.WriteAllText(Path.Combine(folder, "Options.xml"),
                "<StiOptions><Designer><AllowAuthorizeWithLicenseKey>true</AllowAuthorizeWithLicenseKey></Designer></StiOptions>");
            // The expected line matches the -lkey title, so the options file alone must turn on
            // AllowAuthorizeWithLicenseKey.
            Assert.Equal("Designer: Report; start screen; license key", Run(folder, ""));
        }

        [Fact]
        public void CustomWizardDeletesTheLoadedReportFile()
        {
            var folder = MakeFolder();
            // The title shows "a" rather than a.mrt, which means the report keeps the name taken
            // from its file but no longer has a file; it is also marked modified.
            Assert.Equal("Designer: a; modified; start screen", Run(folder, "a.mrt -customwizard"));
            Assert.False(File.Exists(Path.Combine(folder, "a.mrt")));
        }

        [Fact]
        public void ScheduleRunsTheTaskAndEnds()
        {
            Assert.Equal("Scheduler: task nightly", Run(MakeFolder(), "-schedule nightly", true));
        }

        [Fact]
        public void EachImporterReturnsAReportOfTheBytesItIsGiven()
        {
            // InitImports is looked up by name as a private static method, so renaming it or
            // changing either modifier makes GetMethod give null and Invoke throw.
            typeof(StiStart).GetMethod("InitImports", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var file = Path.GetTempFileName();
            byte[] data = { 1, 2 }, memo = { 3 };
            var properties = typeof(StiOptions.Designer.MainMenu).GetProperties();
            Assert.Equal(8, properties.Length);
            foreach (var property in properties)
            {
                var importer = property.GetValue(null);
                var foxPro = importer as Func<byte[], byte[], StiReport>;
                // Visual FoxPro's importer is the only two-argument one; a property left null
                // would make the cast give null and the call throw.
                var report = foxPro != null ? foxPro(data, memo) : ((Func<byte[], StiReport>)importer)(data);
                report.Save(file);
                // Save writes the report's bytes back: {1, 2} for each one-argument importer, and
                // {1, 2, 3} for Visual FoxPro, whose memo bytes follow the data bytes.
                Assert.Equal(foxPro != null ? new byte[] { 1, 2, 3 } : data, File.ReadAllBytes(file));
            }
        }
    }
}
