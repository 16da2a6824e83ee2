// Stand-in for the LogicNP.CryptoLicensing licence library (not the real product).
// It stores and loads licence codes and custom info, but it holds no validation logic:
// no code, trial included, is ever Valid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace LogicNP.CryptoLicensing
{
    public enum LicenseStatus
    {
        NotValidated,
        Valid,
        InValid
    }

    public enum LicenseStorageMode
    {
        None,
        ToFile,
        ToRegistry
    }

    public enum SerialValidationResult
    {
        Success,
        Failed,
        NotASerial
    }

    public class CryptoLicense
    {
        readonly Dictionary<string, string> _customInfo = new Dictionary<string, string>();

        public CryptoLicense()
        {
        }

        public CryptoLicense(LicenseStorageMode storageMode, string validationKey)
        {
            StorageMode = storageMode;
            ValidationKey = validationKey;
        }

        public string ValidationKey { get; set; }
        public string LicenseCode { get; set; }
        public LicenseStorageMode StorageMode { get; set; }
        public string LicenseServiceURL { get; set; }
        public string LicenseServiceSettingsFilePath { get; set; }

        /// <summary>No code validates here: an empty code is not validated, any other is invalid.</summary>
        public LicenseStatus Status
        {
            get { return string.IsNullOrEmpty(LicenseCode) ? LicenseStatus.NotValidated : LicenseStatus.InValid; }
        }

        public int MaxUsageDays { get { return 0; } }
        public int CurrentUsageDays { get { return 0; } }
        public bool HasDateExpires { get { return false; } }
        public DateTime DateExpires { get { return DateTime.MaxValue; } }

        public bool IsEvaluationLicense()
        {
            return false;
        }

        public bool IsFeaturePresentEx(int feature)
        {
            return false;
        }

        public bool TryGetCustomInfo(string name, out string value)
        {
            return _customInfo.TryGetValue(name, out value);
        }

        public void SetCustomInfo(string name, string value)
        {
            _customInfo[name] = value;
        }

        public string GetLocalMachineCodeAsString()
        {
            using (var sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName));
                return Convert.ToBase64String(hash, 0, 12);
            }
        }

        public void InitWebRequest(HttpWebRequest request)
        {
        }

        /// <summary>Where Save writes and Load reads: one file per storage mode and validation key.</summary>
        string StorePath()
        {
            string key;
            using (var sha = SHA1.Create())
            {
                key = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(ValidationKey ?? string.Empty))).Replace("-", "");
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CryptoLicensing", StorageMode + "_" + key + ".lic");
        }

        public bool Load()
        {
            string path = StorePath();
            if (!File.Exists(path))
                return false;
            string[] lines = File.ReadAllLines(path);
            LicenseCode = lines.Length > 0 ? lines[0] : null;
            _customInfo.Clear();
            foreach (string line in lines.Skip(1))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                    _customInfo[line.Substring(0, i)] = line.Substring(i + 1);
            }
            return true;
        }

        public bool Save()
        {
            string path = StorePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, new[] { LicenseCode ?? string.Empty }.Concat(_customInfo.Select(p => p.Key + "=" + p.Value)));
            return true;
        }

        public bool Remove()
        {
            string path = StorePath();
            LicenseCode = null;
            _customInfo.Clear();
            if (!File.Exists(path))
                return false;
            File.Delete(path);
            return true;
        }
    }
}
