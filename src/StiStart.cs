/*
 * Starts the report designer application: it prepares the process, then reads command-line
 * arguments that pick a mode, load a report, document or style file, and set options, before
 * opening one window. Main owns the flow. The Process* handlers each try to claim one argument and
 * record their choice in static fields. The Run* methods then read those fields to choose the
 * report designer, style designer or viewer. All handlers act on the one shared report field. The
 * unhandled-exception handler reads the designer field to save the open report before an error is
 * shown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Stimulsoft.Report;
using Stimulsoft.Report.Design;
using Stimulsoft.Base;
using Stimulsoft.Base.Serializing;
using Stimulsoft.Report.Helpers;

namespace Designer
{
    /// <summary>
    /// Класс запуска программы.
    /// </summary>
    public static class StiStart
    {
        #region Fields
        /// <summary>
        /// Prefix matched case-insensitively; everything after it, including any separator such as
        /// "=", becomes the cloud report value passed to the designer.
        /// </summary>
        private const string CloudReportArg = "-cloudreport";
        /// <summary>
        /// Full type name of the wizard service the designer runs after loading; it stays null for
        /// "-runwizard=blank" and when no wizard argument is given.
        /// </summary>
        private static string wizardType;
        private static bool isRunWizard;
        private static bool isReportViewer;
        private static bool isStyleDesigner;
        private static bool isSDKey;
        private static bool isRUNKey;
        private static string cloudReport;
        /// <summary>
        /// Shared report that every argument handler loads into or configures. A
        /// "-runwizard=blankdashboard" argument replaces it, so anything that earlier arguments put
        /// on the previous instance is not carried over.
        /// </summary>
        private static StiReport report;
        /// <summary>
        /// Defaults to true, so the start screen shows unless "-startscreen=false" is given.
        /// </summary>
        private static bool isStartScreen = true;
        /// <summary>
        /// Set only when the ribbon designer is created, so the crash handler can find the report
        /// being edited; it stays null in viewer and style-designer modes.
        /// </summary>
        private static StiRibbonDesigner ribbonDesigner;
        #endregion

        #region Methods.Properies
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Registered first so that exceptions from any later step, including argument
            // handling, reach the report-saving crash handler.
            AppDomain.CurrentDomain.UnhandledException += AppDomain_UnhandledException;

            try
            {
                // Per-monitor DPI awareness has to be set before any window exists. If the call
                // throws, the designer falls back to the HighDpi scale mode instead of Auto.
                if (StiOptions.Designer.DesignerScale == StiDesignerScaleMode.Auto)
                {
                    Stimulsoft.Report.Win.StiDpiAwarenessHelper.SetPerMonitorDpiAware();
                }
            }
            catch
            {
                StiOptions.Designer.DesignerScale = StiDesignerScaleMode.HighDpi;
            }

            StiWizardHelper.InitServices();

            // These two calls must come before the first window is created, including the
            // MessageBox shown below.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Without the accounts assembly the application shows a message and exits before
            // creating a report or reading arguments.
            if (!TryToLoadAccountsAssembly())
            {
                MessageBox.Show("Unable to load assembly \"Stimulsoft.Accounts.Wpf\"", "Stimulsoft Designer", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            Stimulsoft.Base.TaskScheduler.StiTaskSchedulerSettings.TryToLoadTaskShedulerAssembly();
            report = new StiReport();

            // Only the dashboard-not-supported exception is caught here; any other failure, such
            // as a corrupt report file, leaves Main and goes to the unhandled-exception handler.
            try
            {
                LoadDesignerOptions();

                #region Processing of command line arguments
                if (args != null && args.Length > 0)
                {
                    // The schedule form is checked before the loop and needs exactly two
                    // arguments, for example "-schedule task1". It runs that task and ends the
                    // process without opening any window.
                    if (ProcessRunSheduler(args)) return;

                    // Handlers are tried in order and the first one that returns true consumes the
                    // argument. Arguments that no switch claims are treated as file paths, but
                    // only if such a file exists, so unknown switches and missing files are
                    // ignored without an error.
                    foreach (var arg in args)
                    {
                        if (string.IsNullOrWhiteSpace(arg)) continue;

                        if (ProcessRunDesktop(arg)) continue;
                        if (ProcessRunWizard(arg)) continue;
                        if (ProcessStartScreen(arg)) continue;
                        if (ProcessCloudItem(arg)) continue;
                        if (ProcessRunWizard(arg)) continue;
                        if (ProcessFriendlyDataKey(report, arg)) continue;
                        if (ProcessAllowAuthorizeWithLicenseKeyKey(arg)) continue;
                        if (ProcessSDKey(arg)) continue;
                        if (ProcessRUNKey(arg)) continue;
                        if (ProcessRunCustomWizard(arg, report)) continue;

                        if (File.Exists(arg))
                        {
                            if (ProcessFileMrt(arg, report)) continue;
                            if (ProcessFileMrz(arg, report)) continue;
                            if (ProcessFileMrx(arg, report)) continue;
                            if (ProcessFileMdc(arg, report)) continue;
                            if (ProcessFileMdz(arg, report)) continue;
                            if (ProcessFileMdx(arg, report)) continue;
                            if (ProcessFileSts(arg, report)) continue;
                        }
                    }
                }
                #endregion

                // Mode precedence when several flags are set: wizard, then "-sd", then a .sts
                // file, then "-run", then a loaded document; the report designer is the fallback.
                // For example, "a.mdc -sd" opens the style designer, not the viewer.
                if (isRunWizard)
                {
                    RunReportDesigner(report);
                }
                else if (isSDKey)
                {
                    RunStyleDesigner(report);
                }
                else if (isStyleDesigner)
                {
                    RunStyleDesignerInReportDesigner(report);
                }
                else if (isRUNKey)
                {
                    RunReportViewer(report);
                }
                else if (isReportViewer)
                {
                    RunReportViewer(report);
                }
                else
                {
                    RunReportDesigner(report);
                }
            }
            catch (StiDashboardNotSupportedException)
            {
                Stimulsoft.Report.Win.Dashboard.StiDashboardNotSupportedForm.Run(null);
            }
        }

        private static void AppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Before the error is shown, the report open in the designer is saved to the
            // unsaved-report location. Nothing is saved if the crash happens before the designer
            // exists; a failure while saving is ignored, and the error is still shown.
            TrySaveReport();
            var exc = (Exception)e.ExceptionObject;
            if (exc != null)
                StiExceptionProvider.Show(exc);
        }

        /// <summary>
        /// Loads the accounts assembly from the folder of the running executable, not the working
        /// directory, and calls its static InitWinForms method if one exists. It returns false for
        /// a missing file or type, or any exception; a missing InitWinForms method still counts as
        /// success.
        /// </summary>
        private static bool TryToLoadAccountsAssembly()
        {
            try
            {
                string accountsAssemblyPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Stimulsoft.Accounts.Wpf.dll");
                if (!File.Exists(accountsAssemblyPath))
                    return false;

                Assembly accountsAssembly = Assembly.LoadFile(accountsAssemblyPath);
                if (accountsAssembly == null)
                    return false;

                var type = accountsAssembly.GetType("Stimulsoft.Accounts.Wpf.StiAccountData");
                if (type == null)
                    return false;

                type.GetMethod("InitWinForms", BindingFlags.Static | BindingFlags.Public)?.Invoke(null, null);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses a relative path, so the options file is looked up in the current working directory.
        /// </summary>
        private static void LoadDesignerOptions()
        {
            if (File.Exists("Options.xml"))
                StiOptions.Load("Options.xml");
        }

        /// <summary>
        /// Needs the form "-startscreen=value". Without "=" the argument is not claimed and goes on
        /// to the other handlers. Any value other than true or false is still consumed but leaves
        /// the setting unchanged.
        /// </summary>
        private static bool ProcessStartScreen(string arg)
        {
            if (!arg.ToLowerInvariant().StartsWith("-startscreen"))
                return false;

            int pos = arg.IndexOf('=');
            if (pos == -1)
                return false;

            switch (arg.Substring(pos + 1).ToLowerInvariant().Trim())
            {
                case "true":
                    isStartScreen = true;
                    return true;
                case "false":
                    isStartScreen = false;
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// If an earlier argument loaded a report file, that file is deleted from disk. The report
        /// is marked modified and its path cleared, so it counts as unsaved and new. Failures are
        /// ignored, and the argument is consumed either way.
        /// </summary>
        private static bool ProcessRunCustomWizard(string arg, StiReport report)
        {
            if (!arg.ToLowerInvariant().StartsWith("-customwizard"))
                return false;

            if (report != null && !string.IsNullOrEmpty(report.ReportFile) && File.Exists(report.ReportFile))
            {
                try
                {
                    report.IsModified = true;
                    File.Delete(report.ReportFile);
                    report.ReportFile = string.Empty;
                }
                catch { }
            }
            return true;
        }

        private static bool ProcessRunSheduler(string[] args)
        {
            if (args.Length == 2 && args[0].ToLowerInvariant() == "-schedule")
            {
                Stimulsoft.Base.TaskScheduler.StiTaskSchedulerSettings.Run(args[1]);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false even when it matches, so the argument keeps going through the remaining
        /// handlers after the desktop flag is set.
        /// </summary>
        private static bool ProcessRunDesktop(string arg)
        {
            if (arg.ToLowerInvariant().StartsWith("-rundesktop"))
            {
                StiStimulsoftApps.IsDesignerRunFromDesktop = true;
                return false;
            }

            return false;
        }

        /// <summary>
        /// Only arguments in the form "-runwizard=kind" are claimed. An unknown kind or a missing
        /// "=" returns false, so the argument falls through to the file-path check.
        /// </summary>
        private static bool ProcessRunWizard(string arg)
        {
            if (!arg.ToLowerInvariant().StartsWith("-runwizard"))
                return false;

            int pos = arg.IndexOf('=');
            if (pos == -1)
                return false;

            switch (arg.Substring(pos + 1).ToLowerInvariant().Trim())
            {
                case "blank":
                    isRunWizard = true;
                    return true;

                case "blankdashboard":
                    wizardType = "Stimulsoft.Report.Design.Wizards.StiBlankDashboardWizardService";
                    isRunWizard = true;
                    // Replaces the shared report with a new dashboard report, and the following
                    // handlers see the new instance.
                    report = StiReport.CreateNewDashboard();
                    return true;

                case "standard":
                    wizardType = "Stimulsoft.Report.Design.Wizards.StiStandardWizardService";
                    isRunWizard = true;
                    return true;

                case "masterdetail":
                    wizardType = "Stimulsoft.Report.Design.Wizards.StiMasterDetailWizardService";
                    isRunWizard = true;
                    return true;

                case "label":
                    wizardType = "Stimulsoft.Report.Design.Wizards.StiLabelWizardService";
                    isRunWizard = true;
                    return true;

                case "crosstab":
                    wizardType = "Stimulsoft.Report.Design.Wizards.StiCrossTabWizardService";
                    isRunWizard = true;
                    return true;

                case "chart":
                    wizardType = "Stimulsoft.Report.Design.Wizards.StiChartWizardService";
                    isRunWizard = true;
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The prefix check already guarantees an "=" exists. If the folder is missing the argument
        /// is not claimed; once the folder exists, the argument is consumed even when reading data
        /// throws. Each item found is registered as data on the report.
        /// </summary>
        private static bool ProcessFriendlyDataKey(StiReport report, string arg)
        {
            if (!arg.StartsWithInvariantIgnoreCase("-data="))
                return false;

            int pos = arg.IndexOf('=');
            if (pos == -1)
                return false;

            var filesFolder = arg.Substring(pos + 1);

            try
            {
                if (!Directory.Exists(filesFolder))
                    return false;

                StiFriendlyData.GetFromFolder(filesFolder)?.ForEach(d => report.RegData(d));
            }
            catch { }

            return true;
        }

        private static bool ProcessAllowAuthorizeWithLicenseKeyKey(string arg)
        {
            if (arg.ToLowerInvariant() != "-lkey")
                return false;

            StiOptions.Designer.AllowAuthorizeWithLicenseKey = true;
            return true;
        }

        private static bool ProcessSDKey(string arg)
        {
            if (arg.ToLowerInvariant() != "-sd")
                return false;

            isSDKey = true;
            return true;
        }

        private static bool ProcessRUNKey(string arg)
        {
            if (arg.ToLowerInvariant() != "-run")
                return false;

            isRUNKey = true;
            return true;
        }

        /// <summary>
        /// Matched only by extension. Load errors are not caught here and end startup through the
        /// unhandled-exception handler.
        /// </summary>
        private static bool ProcessFileMrt(string arg, StiReport report)
        {
            if (!arg.ToLowerInvariant().EndsWith(".mrt"))
                return false;

            report.Load(arg);
            return true;
        }

        private static bool ProcessCloudItem(string arg)
        {
            if (!arg.ToLowerInvariant().StartsWith(CloudReportArg))
                return false;

            cloudReport = arg.Substring(CloudReportArg.Length);
            return true;
        }

        private static bool ProcessFileMrz(string arg, StiReport report)
        {
            if (!arg.EndsWithInvariantIgnoreCase(".mrz"))
                return false;

            report.LoadPackedReport(arg);
            return true;
        }

        /// <summary>
        /// Asks for a password first. If the dialog is cancelled the report is left as it was, but
        /// the argument is still consumed.
        /// </summary>
        private static bool ProcessFileMrx(string arg, StiReport report)
        {
            if (!arg.EndsWithInvariantIgnoreCase(".mrx"))
                return false;

            using (var form = new StiLoadPasswordForm(arg))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    report.LoadEncryptedReport(arg, form.Password);
                }
            }

            return true;
        }

        /// <summary>
        /// Documents are already rendered output, so loading one switches the final mode to the
        /// viewer unless a higher-priority flag is set.
        /// </summary>
        private static bool ProcessFileMdc(string arg, StiReport report)
        {
            if (!arg.EndsWithInvariantIgnoreCase(".mdc"))
                return false;

            report.LoadDocument(arg);
            isReportViewer = true;

            return true;
        }

        private static bool ProcessFileMdz(string arg, StiReport report)
        {
            if (!arg.EndsWithInvariantIgnoreCase(".mdz"))
                return false;

            report.LoadPackedDocument(arg);
            isReportViewer = true;
            return true;
        }

        private static bool ProcessFileMdx(string arg, StiReport report)
        {
            if (!arg.EndsWithInvariantIgnoreCase(".mdx"))
                return false;

            using (var form = new StiLoadPasswordForm(arg))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    report.LoadEncryptedDocument(arg, form.Password);
                }
            }

            // Viewer mode is set even when the password dialog was cancelled, so the viewer then
            // shows whatever the report currently holds.
            isReportViewer = true;
            return true;
        }

        /// <summary>
        /// Loads only the styles into the current report and gives it a matching .mrt path, for
        /// example "C:\s\a.sts" becomes "C:\s\a.mrt".
        /// </summary>
        private static bool ProcessFileSts(string arg, StiReport report)
        {
            if (!arg.EndsWithInvariantIgnoreCase(".sts"))
                return false;

            report.Styles.Load(arg);
            report.ReportFile = Path.ChangeExtension(arg, "mrt");
            isStyleDesigner = true;
            return true;
        }
        
        /// <summary>
        /// Checks for the viewer control by its assembly-qualified name. If the type cannot be
        /// found, the method returns and the application ends without showing anything.
        /// </summary>
        private static void RunReportViewer(StiReport report)
        {
            bool isReportViewerExists = false;
            try
            {
                isReportViewerExists = StiTypeFinder.GetType("Stimulsoft.Report.Viewer.StiViewerControl, Stimulsoft.Report.Win, Version=2021.3.7.0, Culture=neutral, PublicKeyToken=ebe6666cba19647a") != null;
            }
            catch
            {
            }

            if (!isReportViewerExists)
                return;

            // Only "-run" renders here, because documents loaded from .mdc, .mdz or .mdx files
            // already hold rendered pages.
            if (isRUNKey)
                report.Render();

            StiOptions.Viewer.Windows.ShowInTaskbar = true;
            report.Show(true);
        }

        /// <summary>
        /// Global designer options, the import delegates and the wizard to run must be set before
        /// the designer is constructed. Application.Run then blocks until the designer window
        /// closes.
        /// </summary>
        private static void RunReportDesigner(StiReport report)
        {
            StiDesigner.RunInDesignMode = true;
            StiOptions.Designer.ShowDesignerInTaskbar = true;

            StiOptions.Designer.Ribbon.ShowMainMenuHelp = true;
            InitImports();

            StiOptions.Designer.RunSpecificWizardAfterLoad = wizardType;

            ribbonDesigner = new StiRibbonDesigner(report, cloudReport, isStartScreen);
            Application.Run(ribbonDesigner);
        }

        /// <summary>
        /// Uses the ribbon designer opened in styles mode, which .sts files select, as opposed to
        /// the standalone style designer that "-sd" selects.
        /// </summary>
        private static void RunStyleDesignerInReportDesigner(StiReport report)
        {
            StiOptions.Designer.ShowDesignerInStylesMode = true;
            RunReportDesigner(report);
        }

        private static void RunStyleDesigner(StiReport report)
        {
            var styleDesigner = new StiStyleDesigner(null, report)
            {
                ShowGetStylesButton = false,
                ShowInTaskbar = true
            };
            Application.Run(styleDesigner);
        }

        /// <summary>
        /// Registers the designer's import menu handlers. Each one converts the given file bytes
        /// with one importer; on any exception it shows the error and returns null instead of
        /// letting the exception escape.
        /// </summary>
        private static void InitImports()
        {
            StiOptions.Designer.MainMenu.ImportActiveReports = (bytes) => 
            {
                try
                {
                    return Stimulsoft.Report.Import.StiActiveReportsHelper.Import(bytes);
                }
                catch (Exception e)
                {
                    StiExceptionProvider.Show(e);
                    return null;
                }
            };

            StiOptions.Designer.MainMenu.ImportComponentOneReports = (bytes) =>
            {
                try
                {
                    return Stimulsoft.Report.Import.StiComponentOneReportsHelper.Import(bytes);
                }
                catch (Exception e)
                {
                    StiExceptionProvider.Show(e);
                    return null;
                }
            };

            StiOptions.Designer.MainMenu.ImportFastReports = (bytes) =>
            {
                try
                {
                    return Stimulsoft.Report.Import.StiFastReportsHelper.Import(bytes);
                }
                catch (Exception e)
                {
                    StiExceptionProvider.Show(e);
                    return null;
                }
            };

            StiOptions.Designer.MainMenu.ImportReportSharpShooter = (bytes) =>
            {
                try
                {
                    return Stimulsoft.Report.Import.StiReportSharpShooterHelper.Import(bytes);
                }
                catch (Exception e)
                {
                    StiExceptionProvider.Show(e);
                    return null;
                }
            };

            StiOptions.Designer.MainMenu.ImportRtf = (bytes) =>
            {
                try
                {
                    return Stimulsoft.Report.Import.StiRtfHelper.Import(bytes);
                }
                catch (Exception e)
                {
                    StiExceptionProvider.Show(e);
                    return null;
                }
            };

            StiOptions.Designer.MainMenu.ImportTelerikReports = (bytes) =>
            {
                try
                {
                    return Stimulsoft.Report.Import.StiTelerikReportsHelper.Import(bytes);
                }
                catch (Exception e)
                {
                    StiExceptionProvider.Show(e);
                    return null;
                }
            };

            // This importer takes two inputs, the data bytes and the memo bytes, unlike the
            // single-buffer importers above.
            StiOptions.Designer.MainMenu.ImportVisualFoxPro = (dataBytes, memoBytes) =>
            {
                try
                {
                    return Stimulsoft.Report.Import.StiVisualFoxProHelper.Import(dataBytes, memoBytes);
                }
                catch (Exception e)
                {
                    StiExceptionProvider.Show(e);
                    return null;
                }
            };

            StiOptions.Designer.MainMenu.ImportMicrosoftReportingServices = (bytes) =>
            {
                try
                {
                    return Stimulsoft.Report.Import.StiReportingServicesHelper.Import(bytes);
                }
                catch (Exception e)
                {
                    StiExceptionProvider.Show(e);
                    return null;
                }
            };
        }

        /// <summary>
        /// Saves under a path derived from the report name and swallows any failure, so the caller
        /// can still show the original error.
        /// </summary>
        private static void TrySaveReport()
        {
            if (ribbonDesigner != null && ribbonDesigner.Report != null)
            {
                try
                {
                    var path = Stimulsoft.Base.Exceptions.StiUnsaveReportRepository.GetReportPath(ribbonDesigner.Report.ReportName);
                    ribbonDesigner.Report.Save(path);
                }
                catch { }
            }
        }
        #endregion
    }
}
