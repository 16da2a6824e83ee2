/*
 * Locates the running assembly and the folders the application uses, creates and cleans a temp
 * area under the system temp path, shows WinForms file and folder dialogs, and maps paths on
 * mapped network drives to UNC form. The assembly path, full name and resources path are computed
 * on first use and cached in static fields, and later calls return the cached values. Dialog
 * helpers turn FileExtension values into dialog filters through their Description attributes, so
 * those descriptions must use filter syntax. Cancelled dialogs yield null for single paths and an
 * empty list for file loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Daldevik.Utility.Extensions;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace Daldevik.Utility
{
    public class FileUtility
	{
		/// <summary>
		/// Filled lazily by GetAssemblyVersion or GetAssemblyPath; because the field is public, a
		/// value set from outside is used instead.
		/// </summary>
		public static string _AssemblyPath;
		public static string _AssemblyFullName;
		static string _AppResourcePath;

		/// <summary>
		/// Win32 call from mpr.dll that writes the remote name behind a local drive such as "Z:"
		/// into remoteName; length gives the buffer size in characters, and 0 is returned on
		/// success.
		/// </summary>
		[DllImport("mpr.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern int WNetGetConnection(
			[MarshalAs(UnmanagedType.LPTStr)] string localName,
			[MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
			ref int length);

		public static string GetAssemblyVersion()
		{
			if (string.IsNullOrEmpty(_AssemblyPath))
			{
				_AssemblyPath = Assembly.GetExecutingAssembly().Location;
			}

			// Reads the version from the assembly file on disk, located through the cached path.
			return AssemblyName.GetAssemblyName(_AssemblyPath).Version.ToString();
		}
		public static string GetAssemblyPath()
		{
			if (string.IsNullOrEmpty(_AssemblyPath))
			{
				_AssemblyPath = Assembly.GetExecutingAssembly().Location;
			}
			return _AssemblyPath;
		}
		public static string  GetApplicationSettingsFolder()
		{
			string fn = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				"MelbeNix");
			// CreateDirectory does nothing when the folder exists, so every call can repeat it and
			// always returns an existing folder.
			Directory.CreateDirectory(fn);
			return fn;
		}
		public static string GetAssemblyDirectoryPath()
		{
			// The trailing backslash lets callers append names by plain concatenation, as
			// GetApplicationResourcesPath does.
			return Path.GetDirectoryName(FileUtility.GetAssemblyPath()) + "\\";
		}
		public static string GetAssemblyFullName()
		{
			if (string.IsNullOrEmpty(_AssemblyFullName))
			{
				_AssemblyFullName = System.Reflection.Assembly.GetExecutingAssembly().GetName().FullName;
			}
			return _AssemblyFullName;
		}
		public static object GetAssemblyName()
		{
			// The simple name, without version or culture, typed as object.
			return System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
		}
		public static string GetApplicationResourcesPath()
		{
			if (string.IsNullOrEmpty(_AppResourcePath))
			{
				_AppResourcePath = FileUtility.GetAssemblyDirectoryPath() + "Resources\\";
			}
			return _AppResourcePath;
		}

		public static DirectoryInfo GetUserFolder()
		{
			// The roaming application data root itself, not the MelbeNix subfolder used for
			// settings.
			return new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
		}

		public static DirectoryInfo GetTempDirectory(string tempFolderName = "")
		{
		    // With an empty name Path.Combine yields the shared MelbeNix root, which is created on
		    // demand like any subfolder.
		    var tempDirectory = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "MelbeNix", tempFolderName));
            if (!tempDirectory.Exists) tempDirectory.Create();
			return tempDirectory;
		}
		public static void CleanTempFolders()
		{
		    var tempDirectory = FileUtility.GetTempDirectory("");
			// Only subfolders of the shared root are cleaned; files lying directly in the root
			// stay.
			foreach (var item in tempDirectory.GetDirectories())
			{
				var fileInTemp = item.GetFiles("*.*", SearchOption.AllDirectories).ToList();
				// Walking backwards lets deleted files be removed from the list without shifting
				// entries still to visit; files that fail to delete, for instance while locked,
				// stay in the list.
				for (int i = fileInTemp.Count - 1; i >= 0; i--)
				{
					FileInfo file = fileInTemp[i];
					try
					{
						file.Delete();
						fileInTemp.Remove(file);
					}
					catch (Exception)
					{
					}
				}
				// A subfolder is removed, together with any empty folders under it, only when all
				// its files went; otherwise it is kept so the remaining files survive.
				if (fileInTemp.Count == 0) item.Delete(true);
			}
		}

		public static DirectoryInfo LoadDirectory(string defaultPath = "")
		{
		    var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
		    folderBrowserDialog.SelectedPath = defaultPath;
		    // Returns null when the dialog is cancelled.
		    if (folderBrowserDialog.ShowDialog() != DialogResult.OK) return null;
		    return new DirectoryInfo(folderBrowserDialog.SelectedPath);
		}
		/// <summary>
		/// Cinverts a path to connected network drive to UNC path
		/// </summary>
		/// <param name="originalPath"></param>
		/// <returns></returns>
		public static string GetUNCPath(string originalPath)
		{
			if (originalPath == null) return null;

			StringBuilder sb = new StringBuilder(512);
			int size = sb.Capacity;

			// Anything not shaped like "X:..." with at least three characters, including a bare
			// "Z:", UNC paths and relative paths, is returned unchanged.
			if (originalPath.Length <= 2 || originalPath[1] != ':')
			{
				return originalPath;
			}

			char c = originalPath[0];
			if (c < 'a' || c > 'z') 
			{
				if (c < 'A' || c > 'Z')
				{
					return originalPath; // not a valid drive letter
				}
			}

			// Only the drive part, such as "Z:", is looked up.
			int error = WNetGetConnection(originalPath.Substring(0, 2), sb, ref size);
			if (error == 0)
			{
				DirectoryInfo di = new DirectoryInfo(originalPath);
				// Strips the root, so "Z:\Data\a.txt" becomes "Data\a.txt".
				string path = Path.GetFullPath(originalPath)
					.Substring(Path.GetPathRoot(originalPath).Length);
				// An empty trim array trims white space; with Z: mapped to \\host\share the
				// example above gives "\\host\share\Data\a.txt".
				return Path.Combine(sb.ToString().TrimEnd(new char[] { }), path);
			}

			// Drives that are not network connections, and any lookup error, leave the path as
			// given.
			return originalPath;
		}

		public static string SaveFilePath(FileExtension filex, bool overwritePrompt = true)
		{
			// The enum value's description becomes the whole filter, for example "Images|*.png".
			return FileUtility.SaveFilePath(filex.GetDescription(), overwritePrompt);
		}

		public static string SaveFilePath(string filter, bool overwritePrompt = true)
		{
		    var saveFileDialog = new System.Windows.Forms.SaveFileDialog();

		    // A null or empty filter falls back to a single all-files entry.
		    if (string.IsNullOrEmpty(filter)) filter = "AllFilesType|*.*";
		    saveFileDialog.AddExtension = true;
		    saveFileDialog.Filter = filter;
		    saveFileDialog.OverwritePrompt = overwritePrompt;
		    // Null signals a cancelled dialog.
		    if (saveFileDialog.ShowDialog() != DialogResult.OK) return null;
		    return saveFileDialog.FileName;
		}

        public static List<string> LoadFiles(FileExtension filter, Folders path, bool multiple = false)
        {
            // The Folders value's name is used as a subfolder of the assembly directory; the call
            // resolves to the FileExtension overload that builds a filter from each set flag.
            string targetPath = Path.Combine(GetAssemblyDirectoryPath(), path.ToString());
            return FileUtility.LoadFiles(filter, targetPath, multiple);
        }
        public static List<string> LoadFiles(string filter,  string path = null, bool multiple = false)
		{
		    var openfiledialog = new System.Windows.Forms.OpenFileDialog();
		    if (!string.IsNullOrEmpty(path))
		    {
		        // A folder that does not exist leaves the dialog at its default start location.
		        openfiledialog.InitialDirectory = Directory.Exists(path) ? path : "";
		    }

		    openfiledialog.Multiselect = multiple;
		    openfiledialog.Filter = filter;

		    //to Show FileName
		    openfiledialog.FileName = openfiledialog.InitialDirectory;
		    // Cancel, or OK with no file name, both yield an empty list rather than null.
		    if (openfiledialog.ShowDialog() != DialogResult.OK)
		        return new List<string>();

		    if (string.IsNullOrEmpty(openfiledialog.FileName))
		        return new List<string>();

		    // FileNames holds a single entry unless multiple was true.
		    var files = openfiledialog.FileNames.ToList();
		    openfiledialog.Dispose();
		    return files;
		}

		public static string GetTempFile(string folder, string Extension)
		{
			// A fresh GUID name keeps files apart; the folder is created under the temp root if
			// missing, but the file itself is not created.
			return Path.Combine(FileUtility.GetTempDirectory(folder).FullName, Guid.NewGuid().ToString() + "." + Extension);
		}

		public static string GetTempFile(Folders folder, FileExtension Extension)
		{
			// Enum member names are used as they are, so the extension is the FileExtension member
			// name, not its description.
			return GetTempFile(folder.ToString(), Extension.ToString());
		}

		public static string GetTempFile(Folders folder, FileExtension Extension, string filename)
		{
			// Only the directory of a generated GUID path is kept; the caller's name replaces the
			// GUID, so repeated calls with the same name yield the same path.
			return Path.Combine(
				Path.GetDirectoryName(GetTempFile(folder.ToString(), Extension.ToString())),
				string.Format("{0}.{1}", filename, Extension.ToString())
				);
		}

		public static void Delete(string imgPath)
		{
			try
			{
				// Null or empty paths are skipped; File.Delete does not throw for a missing file,
				// and other failures are logged as Critical and swallowed.
				if (!string.IsNullOrEmpty(imgPath))
				{
					File.Delete(imgPath);
				}
			}
			catch (Exception ex)
			{
				Log.LogException(ex, Severity.Critical);
			}
		}
		public static List<string> LoadFiles(FileExtension filterFlags, string path = null, bool multiple = false)
		{
			// Each set flag contributes its own description, so "Images|*.png" and "Text|*.txt"
			// join to "Images|*.png|Text|*.txt", giving one dialog entry per flag.
			var extensions = filterFlags.GetFlags();
			List<string> filterStrings = new List<string>();
			foreach (var ext in extensions)
			{
				filterStrings.Add(ext.GetDescription());
			}
			return FileUtility.LoadFiles(string.Join("|",filterStrings), path, multiple);
		}
	}
}
