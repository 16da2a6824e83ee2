namespace MelbeNix.Licensing
{
    using System;
    using System.IO;
    using System.Net;
    using System.Windows.Forms;
    using LogicNP.CryptoLicensing;
    
    /// <summary>
    /// Wraps license checks against CryptoLicensing, using one validation key for full licenses and
    /// a separate evaluation key for the trial.
    /// </summary>
    public class Licenca
    {
        public Licenca()
        {
            // Sets the process-wide TLS protocol for every later web request, including version
            // lookups and activation.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public string Serial { get; set; }
        public string Url { get; set; }
        public string Path { get; set; }
        public bool IsDemoLicense { get; set; }

        /// <summary>
        /// Ob zagonu aplikacije preveri ali je na voljo še kakšen dan pred potekom free licence
        /// </summary>
        /// <param name="validationKey">Validacijski ključ programa</param>
        /// <param name="demoKey">Demo ključ</param>
        /// <param name="product">Ime produkta za sporočilo</param>
        /// <param name="buyUrl">URL na naslov za nakup licenc</param>
        /// <param name="parent">this.Handle pri zagonu obrazca, this pri klicu iz aplikacije</param>
        /// <param name="testDays">Na kateri dan se mora začeti izpisovati opozorilo</param>
        public bool CheckDemo(string validationKey, string demoKey, string product, string buyUrl, IWin32Window parent, int testDays)
        {
            int daysLeft;
            int ofDays;
            // Returns the same result as the overload below; only the warning dialog is added
            // here.
            bool ValidLicense = this.CheckDemo(validationKey, demoKey, out daysLeft, out ofDays);
            if (ValidLicense)
            {
                string trialFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\MelbeNix\trial.ini";
                // A trial.ini file marks that the user asked not to be warned again, so the dialog
                // is skipped while it exists.
                if(!File.Exists(trialFile) && daysLeft <= testDays)
                {
                    LicenseWillExpire d = new LicenseWillExpire();
                    d.SetData(product, buyUrl, daysLeft, ofDays);
                    if(d.ShowDialog(parent) == DialogResult.Yes)
                    {
                        if(!Directory.Exists(System.IO.Path.GetDirectoryName(trialFile)))
                        {
                            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(trialFile));
                        }
                        if(Directory.Exists(System.IO.Path.GetDirectoryName(trialFile)))
                        {
                            // An empty file is enough, since only its existence is checked.
                            File.WriteAllText(trialFile, string.Empty);
                            return ValidLicense;
                        }
                    }
                    else
                    {
                        // Any other answer deletes the marker, so the warning shows again at the
                        // next start.
                        if (Directory.Exists(System.IO.Path.GetDirectoryName(trialFile)))
                            File.Delete(trialFile);
                    }
                }
            }
            return ValidLicense;
        }

        /// <summary>
        /// Shows the expiry dialog with zero days left and zero of total; the keys and testDays are
        /// not used.
        /// </summary>
        public void ExpireDialog(string validationKey, string demoKey, string product, string buyUrl, IWin32Window parent, int testDays)
        {
            int daysLeft = 0;
            int ofDays = 0;

            LicenseWillExpire d = new LicenseWillExpire();
            d.SetData(product, buyUrl, daysLeft, ofDays);
            d.ShowDialog(parent);
        }

        public bool CheckDemo(string validationKey, string demoKey, out int daysLeft, out int ofDays)
        {
            CryptoLicense p = new CryptoLicense();
            p.ValidationKey = validationKey;
            p.LicenseCode = demoKey;
            // Counts the current day as usable: with MaxUsageDays 30 and CurrentUsageDays 30 this
            // gives 1, not 0. A negative value is left as is, so it is never 0 or above once the
            // trial is over.
            daysLeft = p.MaxUsageDays - p.CurrentUsageDays;
            if (daysLeft >= 0)
                daysLeft = daysLeft + 1;
            ofDays = p.MaxUsageDays;
            // Only a valid evaluation license counts; a valid full key passed as demoKey returns
            // false.
            return p.Status == LicenseStatus.Valid && p.IsEvaluationLicense();
        }

        public bool Status(string validationKey, string demoKey, int moduleId)
        {
            this.IsDemoLicense = false;
            CryptoLicense p = new CryptoLicense();
            p.StorageMode = LicenseStorageMode.ToFile;
            p.ValidationKey = validationKey;
            // Loads a full license from the file storage; the instance is never null after new, so
            // only Status matters.
            p.Load();
            if (p != null)
            {
                if(p.Status == LicenseStatus.Valid)
                {
                    int featureId = TranslateModuleToFeature(moduleId);
                    // A valid full license returns here whether or not the feature is present, and
                    // never falls back to the trial.
                    return p.IsFeaturePresentEx(featureId);
                }
            }
            int daysLeft, ofDays;
            if(this.CheckDemo(validationKey, demoKey, out daysLeft, out ofDays))
            {
                // A trial unlocks every module, so moduleId is not checked.
                this.IsDemoLicense = true;
                return true;
            }
            return false;
        }

        public static int TranslateModuleToFeature(int moduleId)
        {
            // Feature ids are one higher than module ids, so module 0 maps to feature 1.
            return moduleId + 1;
        }

        public void ShowLicensingDialog(string validationKey, string demoKey, int app, string buyUrl)
        {
            LicenseForm a = new LicenseForm(app, validationKey, demoKey, this.Url, this.Path, buyUrl);
            a.SetSerial(Serial);
            a.ShowDialog();
        }

        public void ShowLicensingDialog(string licFile, string validationKey, string demoKey, int app, string buyUrl)
        {
            string name;
            string email;
            string company;
            string serial;
            
            this.ExtractLicInfo(licFile, out name, out email, out company, out serial);
            LicenseForm a = new LicenseForm(app, validationKey, demoKey, this.Url, this.Path, buyUrl);
            a.SetInfo(name, email, company);
            a.SetSerial(serial);
            a.ShowDialog();
        }

        public bool TryActivateLic(string licFile, string validationKey, string demoKey, int app)
        {
            string name;
            string email;
            string company;
            string serial;

            this.ExtractLicInfo(licFile, out name, out email, out company, out serial);
            if (!string.IsNullOrEmpty(serial))
            {

                DateTime start = DateTime.Now;

                Worker a = new Worker(validationKey, demoKey, this.Url, this.Path, app);
                a.Name = name;
                a.Email = email;
                a.Company = company;
                a.Serial = serial;
                a.Activate(false);
                // Busy-waits on the calling thread for at most about 10 seconds, then stops the
                // worker and reads whatever state it reached.
                while(a.Working)
                {
                    if ((DateTime.Now - start).TotalSeconds > 10)
                    {
                        a.Working = false;
                    }
                }
                return a.IsLicenseValid();
            }
            return false;
        }

        private void ExtractLicInfo(string licFile, out string name, out string email, out string company, out string serial)
        {
            name = string.Empty;
            email = string.Empty;
            company = string.Empty;
            serial = string.Empty;
            // Reads "Key=value" lines; if a key appears more than once the last line wins, and
            // missing keys stay empty.
            foreach (var line in File.ReadLines(licFile))
            {
                ExctractInfo("Name=", line, ref name);
                ExctractInfo("Email=", line, ref email);
                ExctractInfo("Company=", line, ref company);
                ExctractInfo("Serial=", line, ref serial);
            }
        }
        
        private void ExctractInfo(string fieldName, string line, ref string name)
        {
            if (line.StartsWith(fieldName))
            {
                // Replace removes every occurrence of the prefix, not only the leading one, so a
                // value that contains it is changed too.
                name = line.Replace(fieldName, "").Trim();
            }
        }

        public VersionsModel GetVersions()
        {
            return VersionsModel.GetVersions(this.Url);
        }

        internal static string TranslateFeatureToProduct(int f)
        {
            if(f == 1)
            {
                return "MelbeNix Exchange";
            }
            if(f == 2)
            {
                return "MelbeNix Automation";
            }
            // 4095 is matched as a whole value, not split into separate feature bits.
            if(f == 4095)
            {
                return "MelbeNix Pro";
            }
            return string.Empty;
        }
    }
    
    
}
