/*
 * Activates, checks and removes a registry-stored CryptoLicense for one product module, and
 * reports the outcome as text in Status. The constructor loads the license and fills the user
 * fields and Status, falling back to the trial key when no valid license is found. Activate runs
 * _bw_DoWork on a background worker, which sends the serial and machine code to the service and
 * loads the returned license code. _bw_RunWorkerCompleted then checks the module's feature, saves
 * the user data and raises ActivationCompleted. _result and Message carry the outcome from the
 * worker thread to the completion handler.
 */
using LogicNP.CryptoLicensing;
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace MelbeNix.Licensing
{
    internal class Worker
    {
        /// <summary>
        /// Keys under which the user details are kept as custom info inside the saved license.
        /// </summary>
        const string USER = "User";
        const string COMPANY = "Company";
        const string EMAIL = "Email";
        const string SERIAL = "Serial";

        public string Status { get; set; }
        public string Name { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Serial { get; set; }
        public string MachineCode { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Module number handed to Licenca to pick the license feature and appended to the user
        /// data sent to the service.
        /// </summary>
        int App { get; set; }

        internal BackgroundWorker _bw;
        /// <summary>
        /// Set by _bw_DoWork and read by _bw_RunWorkerCompleted to choose the final Status.
        /// </summary>
        internal SerialValidationResult _result;

        public bool Working { get; set; }

        string Url { get; set; }
        string ValidationKey { get; set; }
        string DemoKey { get; set; }
        string Path { get; set; }
        /// <summary>
        /// Starts as true and is only recomputed when a valid license is loaded, so it stays true
        /// for trial or invalid licenses.
        /// </summary>
        public bool IsActiveProduct { get; set; }

        private bool _isDemoLicense = false;
        private CryptoLicense _lic;

        public event EventHandler ActivationCompleted;

        internal Worker(string validationKey, string demoKey, string url, string path, int app)
        {
            Url = url;
            ValidationKey = validationKey;
            DemoKey = demoKey;
            Path = path;
            App = app;
            IsActiveProduct = true;

            // The license comes from the registry, and the machine code is read before any
            // validity check so it is available even without a license.
            _lic = new CryptoLicense(LicenseStorageMode.ToRegistry, validationKey);
            _lic.Load();
            MachineCode = _lic.GetLocalMachineCodeAsString();
            if (_lic == null || _lic.Status != LicenseStatus.Valid)
            {
                int daysLeft;
                int ofDays;
                // CheckDemo replaces the loaded license code with the demo key, so from here on
                // _lic holds the trial license.
                if (CheckDemo(_lic, demoKey, out daysLeft, out ofDays))
                {
                    Status = "Status: Valid - Trial mode. " + daysLeft.ToString() + " days remaining of " + ofDays.ToString();
                }
                else
                {
                    Status = "Status: Invalid License!";
                }
            }
            else
            {
                string value = string.Empty;
                if (_lic.TryGetCustomInfo(USER, out value))
                {
                    Name = value;
                }
                if (_lic.TryGetCustomInfo(COMPANY, out value))
                {
                    Company = value;
                }
                if (_lic.TryGetCustomInfo(EMAIL, out value))
                {
                    Email = value;
                }
                if (_lic.TryGetCustomInfo(SERIAL, out value))
                {
                    Serial = value;
                }
                if (_lic.HasDateExpires)
                {
                    Status = SetUsageDaysText();
                }
                else
                {
                    Status = "Permanent";
                }
                // A valid license still counts as inactive for this product if it lacks the
                // feature mapped from App.
                IsActiveProduct = _lic.IsFeaturePresentEx(Licenca.TranslateModuleToFeature(App));
            }

            _bw = new BackgroundWorker();
            _bw.DoWork += new DoWorkEventHandler(_bw_DoWork);
            _bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_bw_RunWorkerCompleted);
            _bw.ProgressChanged += new ProgressChangedEventHandler(_bw_ProgressChanged);
            // Only cancellation is enabled; progress is never reported, so the ProgressChanged
            // handler stays empty.
            _bw.WorkerSupportsCancellation = true;
        }

        internal bool IsDemo()
        {
            return _isDemoLicense;
        }

        /// <summary>
        /// ValidateData runs first even when validate is false, so Status is always refreshed;
        /// false only skips the check. Calls made while the worker is busy are ignored.
        /// </summary>
        internal void Activate(bool validate)
        {
            if (!_bw.IsBusy)
            {
                Working = true;
                if (ValidateData() || !validate)
                {
                    _bw.RunWorkerAsync();
                }
                else
                {
                    Status = "Data not valid, please check that you specified correct information.";
                }
            }
        }

        /// <summary>
        /// Working is cleared only here, after subscribers have run.
        /// </summary>
        protected virtual void OnActivationCompleted(EventArgs e)
        {
            if (ActivationCompleted != null)
            {
                ActivationCompleted(this, e);
            }
            Working = false;
        }

        internal bool HasDateExpires()
        {
            return _lic.HasDateExpires;
        }

        internal bool IsLicenseValid()
        {
            return _lic.Status == LicenseStatus.Valid;
        }

        private void _bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void _bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A pending cancellation skips both the status update and the ActivationCompleted
            // event.
            if (!_bw.CancellationPending)
            {
                int f = Licenca.TranslateModuleToFeature(App);
                if (!_lic.IsFeaturePresentEx(f))
                {
                    // false removes the license locally without telling the service; the Status it
                    // sets is replaced just below.
                    RemoveLicense(false);
                    if (!string.IsNullOrEmpty(Message))
                    {
                        Status = Message;
                    }
                    else
                    {
                        Status = string.Format("License is not valid for your product: {0}", Licenca.TranslateFeatureToProduct(f));
                    }
                    _result = SerialValidationResult.Failed;
                }
                else
                {
                    // NotASerial means the entered serial is itself tried as a license code.
                    if (_result == SerialValidationResult.NotASerial)
                    {
                        _lic.LicenseCode = Serial;
                        _result = _lic.Status == LicenseStatus.Valid ? SerialValidationResult.Success : SerialValidationResult.Failed;
                    }
                    if (_result == SerialValidationResult.Success)
                    {
                        if (_lic.Status == LicenseStatus.Valid)
                        {
                            _lic.SetCustomInfo(USER, Name);
                            _lic.SetCustomInfo(COMPANY, Company);
                            _lic.SetCustomInfo(EMAIL, Email);
                            // The serial is trimmed only when stored, not when it is sent to the
                            // service.
                            _lic.SetCustomInfo(SERIAL, Serial.Trim());
                            _lic.StorageMode = LicenseStorageMode.ToRegistry;
                            _lic.Save();
                            Status = SetUsageDaysText();
                            _isDemoLicense = false;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(Message))
                            {
                                Status = Message;
                            }
                            else
                            {
                                Status = string.Format("License activation failed, reason: {0}", _lic.Status);
                            }
                        }
                    }
                    else
                    {
                        // Service text of 256 characters or more is not shown; the license status
                        // is reported instead.
                        if (!string.IsNullOrEmpty(Message) && Message.Length < 256)
                        {
                            Status = Message;
                        }
                        else
                        {
                            Status = string.Format("License activation failed, reason: {0}", _lic.Status);
                        }
                    }

                }
                OnActivationCompleted(new EventArgs());
            }
        }

        /// <summary>
        /// With returnLicense true, the service must answer "ok" (in any letter case) before the
        /// local license is removed; with false, only the local copy is removed. After removal the
        /// trial key is checked again. False is returned whenever nothing was removed, and Message
        /// is set only when an exception is caught.
        /// </summary>
        internal bool RemoveLicense(bool returnLicense)
        {
            try
            {
                bool ok = true;
                if (returnLicense)
                {
                    ok = false;
                    var activated = new ActivatedLicense()
                    {
                        SerialCode = Serial,
                        MachineCode = _lic.GetLocalMachineCodeAsString(),
                        UserData = string.Format("{0};~;{1};~;{2};~;{3}", Name, Company, Email, App.ToString())
                    };
                    var act = activated.ToJson();
                    // The JSON is URL-escaped because it travels as a query-string value of a GET
                    // request.
                    string uri = Url.Replace("service.asmx", "api/service2000.asmx/Deactivate?input=" + Uri.EscapeDataString(act));
                    WebClient client = new WebClient();
                    client.Headers.Add("content-type", "application/xhtml+xml");
                    var json = client.DownloadString(uri);

                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(json);
                    foreach (XmlNode node in doc.ChildNodes)
                    {
                        if (node.Name.ToLower() == "string")
                        {
                            // Only the first string element is checked; with none, ok stays false
                            // and nothing is removed.
                            ok = (node.InnerText.ToLower() == "ok");
                            break;
                        }
                    }
                }
                if (ok)
                {
                    var result = _lic.Remove();
                    if (result)
                    {
                        // Reloading after removal lets CheckDemo run on a fresh license object
                        // before the demo key is applied.
                        _lic.Load();
                        int daysLeft;
                        int ofDays;
                        if (CheckDemo(_lic, DemoKey, out daysLeft, out ofDays))
                        {
                            Status = "Status: Valid - Trial mode. " + daysLeft.ToString() + " days remaining of " + ofDays.ToString();
                        }
                        else
                        {
                            Status = "Status: License removed.";
                        }
                        return result;
                    }
                }
            }
            catch (Exception)
            {
                Message = "License can not be deactivated.";
            }
            return false;
        }

        /// <summary>
        /// Runs on the background thread. Errors from the service call or XML parsing are caught by
        /// the inner handler and kept in Message while _result stays Failed; the outer handler
        /// catches setup errors.
        /// </summary>
        private void _bw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Message is cleared so text from an earlier attempt cannot appear in this
                // attempt's status.
                Message = string.Empty;
                string userData = string.Format("{0};~;{1};~;{2};~;{3}", Name, Company, Email, App.ToString());
                _lic.LicenseServiceURL = Url;
                _lic.ValidationKey = ValidationKey;
                _lic.LicenseServiceSettingsFilePath = Path;
                HttpWebRequest req = WebRequest.Create(Url) as HttpWebRequest;
                // The timeout is in milliseconds, so the request given to the license object waits
                // at most 10 seconds.
                req.Timeout = 10000;
                _lic.InitWebRequest(req);
                _result = SerialValidationResult.Failed;
                try
                {
                    if (_result == SerialValidationResult.Failed)
                    {
                        ActivatedLicense activated = new ActivatedLicense()
                        {
                            SerialCode = Serial,
                            MachineCode = _lic.GetLocalMachineCodeAsString(),
                            UserData = userData,
                        };
                        var act = activated.ToJson();
                        string uri = Url.Replace("service.asmx", "api/service2000.asmx/Activate?input=" + Uri.EscapeDataString(act));
                        WebClient client = new WebClient();
                        client.Headers.Add("content-type", "application/xhtml+xml");
                        var json = client.DownloadString(uri);
                        if (!string.IsNullOrEmpty(json))
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.LoadXml(json);
                            foreach (XmlNode node in doc.ChildNodes)
                            {
                                if (node.Name.ToLower() == "string")
                                {
                                    // The service returns the license code; assigning it lets the
                                    // library evaluate Status against the validation key.
                                    _lic.LicenseCode = node.InnerText;
                                    _result = _lic.Status == LicenseStatus.Valid ? SerialValidationResult.Success : SerialValidationResult.Failed;
                                    if (_result != SerialValidationResult.Failed)
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        // On failure the returned text is treated as an error
                                        // message from the service and shown later as the status.
                                        Message = node.InnerText;
                                        break;
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Message = exc.Message;
                }
            }
            catch (Exception ex)
            {
                _result = SerialValidationResult.Failed;
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loads the demo key into the given license and reports whether it is a valid evaluation
        /// license, also storing that result in _isDemoLicense. Days left counts today: with 30
        /// maximum days and 10 used it gives 20 + 1 = 21, while 31 used gives -1, which is left as
        /// it is.
        /// </summary>
        public bool CheckDemo(LogicNP.CryptoLicensing.CryptoLicense License, string demoKey, out int daysLeft, out int ofDays)
        {
            License.LicenseCode = demoKey;
            daysLeft = License.MaxUsageDays - License.CurrentUsageDays;
            if (daysLeft >= 0)
            {
                daysLeft += 1;
            }
            ofDays = License.MaxUsageDays;
            _isDemoLicense = License.Status == LicenseStatus.Valid && License.IsEvaluationLicense();
            return _isDemoLicense;
        }

        private bool ValidateData()
        {
            // The email check only requires an "@" somewhere in the text.
            bool valid = !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Company)
                && !string.IsNullOrEmpty(Email) && Email.Contains("@") && !string.IsNullOrEmpty(Serial);
            if (!valid)
            {
                Status = "Validation failed, please check info.";
                return valid;
            }

            Status = string.Empty;

            return valid;
        }

        /// <summary>
        /// UsageDays already takes off the 7-day grace period, so a negative value means the
        /// license is inside the grace period. For example, -3 means 7 + (-3) = 4 grace days
        /// remain, and any value above 1095 is shown as permanent.
        /// </summary>
        string SetUsageDaysText()
        {
            double us = UsageDays();
            if (us >= 0)
            {
                if (us > 1095)
                {
                    return "Permanent license.";
                }
                else
                {
                    return "Status: Valid. " + us.ToString() + " days remaining.";
                }
            }
            else
            {
                return "Status: Valid. " + (7 + us).ToString() + " days grace period remaining.";
            }
        }

        double UsageDays()
        {
            // For example, an expiry 10.5 days from now gives floor(10.5 - 7) = 3, and one 4 days
            // from now gives -3.
            var a = Math.Floor((_lic.DateExpires - DateTime.Now).TotalDays - 7);
            return a;
        }
    }
}
