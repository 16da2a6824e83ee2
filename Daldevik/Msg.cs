using System;
using System.Configuration;
using Daldevik.Utility;
using MelbeNix.Licensing;

namespace Daldevik
{
    /// <summary>
    /// Licence facade over MelbeNix.Licensing.Licenca. It holds no key: the validation key, the
    /// demo key and the licence service address are read from the appSettings of Daldevik.dll.config
    /// beside this assembly. A missing or empty key validates nothing, so every check then fails.
    /// </summary>
    public static class Msg
    {
        // Module ids as Licenca counts them (feature = module + 1): feature 1 is Exchange, feature
        // 2 is Automation.
        const int ExchangeModule = 0;
        const int AutomationModule = 1;

        /// <summary>
        /// True when Exchange or Automation is licensed (a trial unlocks both).
        /// </summary>
        public static bool License => HasExchange() || HasAutomation();

        /// <summary>
        /// Gates family placement and draw issues.
        /// </summary>
        public static bool HasAutomation() => HasModule(AutomationModule);

        /// <summary>
        /// Gates PDF annotation issues.
        /// </summary>
        public static bool HasExchange() => HasModule(ExchangeModule);

        public static void ShowLicenseDialog()
        {
            CreateLicenca().ShowLicensingDialog(Setting("LicenseValidationKey"), Setting("LicenseDemoKey"), ExchangeModule, Setting("LicenseBuyUrl"));
        }

        /// <summary>
        /// The installed version and the latest one the licence service publishes for this host.
        /// </summary>
        public static string GetLatestVersion()
        {
            var versions = CreateLicenca().GetVersions();
            string latest = Globals.PlatformType == Platform.REVIT ? versions.RevitToolkit : versions.AcadToolkit;
            return $"Installed version: {FileUtility.GetAssemblyVersion()}\nLatest version: {latest ?? "not available"}";
        }

        static bool HasModule(int moduleId)
        {
            try
            {
                return CreateLicenca().Status(Setting("LicenseValidationKey"), Setting("LicenseDemoKey"), moduleId);
            }
            catch (Exception ex)
            {
                // A failing check counts as no licence.
                ex.LogException();
                return false;
            }
        }

        static Licenca CreateLicenca()
        {
            return new Licenca { Url = Setting("LicenseServiceUrl"), Path = Setting("LicenseServicePath") };
        }

        // Read once: every licence check asks for several settings.
        static readonly KeyValueConfigurationCollection s_settings = ConfigurationManager.OpenExeConfiguration(typeof(Msg).Assembly.Location).AppSettings.Settings;

        static string Setting(string name)
        {
            return s_settings[name]?.Value ?? string.Empty;
        }
    }
}
