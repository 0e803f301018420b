/*
 * Holds the helpers behind the context menu. IniFileGenerator turns a command and a list of paths
 * into a small INI-format file in a data folder, and names the editor executable beside this
 * assembly. PathHelper checks extensions, maps menu captions to commands, detects UNC paths and
 * drives, and starts the editor with the file name in a cnmenu= argument. RegistryHelper reads and
 * writes values under a per-user registry key. A click flows through GetCommandId, then
 * ProcessCmdArgumentGenerate, then LaunchAppWithArgument.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using Microsoft.Win32;
using System.Security.Principal;


namespace PEEExtention.Helper
{
    /// <summary>
    /// Holds only a data directory and a file-name factory. The public constructor leaves both to
    /// their defaults.
    /// </summary>
    public class IniFileGenerator
    {
        // Define the enum CommandType with specified integer values
        public enum CommandType
        {
            /// <summary>
            /// None is -1, outside the range from 0 up that the other members take; only those
            /// others appear in CommandMap.
            /// </summary>
            None = -1,
            EditWithPhotosExifEditor,
            ShredFolderWithSDDP,
            ShredRecycleBinWithSDDP,
            ShredDriveWithSDDP,
            ShredUSBWithSDDP
        }

        public enum eAppState
        {
            eNone,
            eBusy,
            eIdle
        }

        /// <summary>
        /// Lookup ignores case, and keys are compared after GetCommandId strips spaces and slashes
        /// from the caption.
        /// </summary>
        public static Dictionary<string, CommandType> CommandMap = new Dictionary<string, CommandType>(StringComparer.OrdinalIgnoreCase)
        {
            { "EditWithPhotosExifEditor" ,CommandType.EditWithPhotosExifEditor},
            { "ShredFolderWithSDDP" ,CommandType.ShredFolderWithSDDP},
            { "ShredRecycleBinWithSDDP" ,CommandType.ShredRecycleBinWithSDDP},
            { "ShredDriveWithSDDP" ,CommandType.ShredDriveWithSDDP},
            { "ShredUSBWithSDDP" ,CommandType.ShredUSBWithSDDP},

        };

        readonly string dataDirectory;
        readonly Func<string> fileNameFactory;

        public IniFileGenerator()
            : this(null)
        {
        }

        /// <summary>
        /// Null arguments keep the defaults: a data folder under roaming application data, resolved
        /// when the file is written, and a timestamp-plus-GUID .ini name.
        /// </summary>
        internal IniFileGenerator(string dataDirectory, Func<string> fileNameFactory = null)
        {
            this.dataDirectory = dataDirectory;
            this.fileNameFactory = fileNameFactory ?? (() => GenerateUniqueFilename(".ini"));
        }

        // Method to generate an INI file that contains the selected file paths and the associated command for processing them.
        public string ProcessCmdArgumentGenerate(CommandType commandType, IEnumerable<string> selectedFiles)
        {
            // The sequence is enumerated once here. A null sequence throws before the try, so the
            // caller gets that exception.
            List<string> files = new List<string>(selectedFiles);

            string dataDir = dataDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Drarotec", "Photos Exif Editor", "Data");
            Directory.CreateDirectory(dataDir);

            // Directory creation and name generation both run outside the try, so their failures
            // go to the caller rather than returning NA.
            string iniFile = fileNameFactory();
            string iniFileFull = Path.Combine(dataDir, iniFile);
            Logger.Instance.Log("INI file :: " + iniFileFull);

            try
            {
                // CreateNew fails instead of overwriting when the name already exists, and that
                // failure lands in the catch. The text is UTF-8 without a byte-order mark.
                using (FileStream stream = new FileStream(iniFileFull, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
                {
                    writer.WriteLine("[Command]");
                    // The command is written as its integer, so EditWithPhotosExifEditor gives
                    // commandtype=0.
                    writer.WriteLine("commandtype=" + ((int)commandType).ToString());
                    writer.WriteLine();

                    writer.WriteLine("[Files]");
                    for (int i = 0; i < files.Count; i++)
                    {
                        // Keys are numbered from 1 in selection order, so two paths give File1 and
                        // File2. Each path is written as-is, with no quoting.
                        writer.WriteLine("File{0}={1}", i + 1, files[i]);
                    }
                }

                Logger.Instance.Log("INI file created successfully: " + iniFile, Logger.ErrorLogType.INFO);
                // Returns the bare name rather than the full path; that name is what the launched
                // program receives.
                return iniFile;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log("Unable to create INI file: " + ex.Message, Logger.ErrorLogType.ERROR);
                // Failure is reported by the string NA, not by an exception.
                return "NA";
            }
        }

        static string GenerateUniqueFilename(string extension)
        {
            // Gives file_, the local time as yyyyMMdd_HHmmss, an underscore, the GUID as 32 hex
            // digits without hyphens, then the extension.
            return string.Format("file_{0:yyyyMMdd_HHmmss}_{1:N}{2}", DateTime.Now, Guid.NewGuid(), extension);
        }

        public string GetAppPath()
        {
            string appPath = string.Empty;
            try
            {
                // Resolves the executable beside the assembly holding this code, without checking
                // that it exists. An exception leaves the empty string, which GenerateDo treats as
                // failure.
                appPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), appName);
                Logger.Instance.Log(appPath);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log("IniFileGenerator.cs::GetAppPath()" + ex.Message);
            }
            return appPath;
        }

        public const string appName = "PhotosExifEditor.exe";
        public const string strFileContext = "Edit With Photos Exif Editor";
    }

    internal static class PathHelper
    {
        const string AppName = "Photos Exif Editor";
        const string SupportedExtention = ".jpeg,.jpg,.png,.tiff,.tif,.mos,.dng,.cr2,.fff,.nef,.nrw,.pef,.sr2,.srf,.psd,.jp2,.arw,.srw,.orf,.pgf,.xmp";
        /// <summary>
        /// Compares against each comma-separated entry, dot included and ignoring case, so ".JPG"
        /// matches but "jpg" does not. A null argument throws inside the loop; it is caught and
        /// logged, and the result is false.
        /// </summary>
        public static bool IsExtentionSupported(string Extention)
        {
            try
            {
                foreach (string type in SupportedExtention.Split(','))
                {
                    if (type.ToLower() == Extention.ToLower())
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log("PathHelper::IsExtentionSupported " + ex.Message);
            }
            return false;
        }
        public static IniFileGenerator.CommandType GetCommandId(string commandStr)
        {
            // Check for null or whitespace in the input parameter
            if (string.IsNullOrWhiteSpace(commandStr))
            {
                return IniFileGenerator.CommandType.None;
            }

            try
            {
                // Every space and slash is removed, not just those at the ends, so a multi-word
                // caption collapses into one key.
                commandStr = commandStr.Replace(" ", ""); // Remove spaces
                commandStr = commandStr.Replace("/", ""); // Remove /
                Logger.Instance.Log("Command=" + commandStr);

                // Attempt to convert the string command to its corresponding enum value
                if (IniFileGenerator.CommandMap.TryGetValue(commandStr.Trim(), out var commandType))
                {
                    Logger.Instance.Log($"Command={commandType}");
                    return commandType;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log("PathHelper::GetCommandId " + ex.Message);
            }

            // Log an error or handle the case where the string does not match any enum value
            Console.WriteLine("Invalid command string: " + commandStr);
            return IniFileGenerator.CommandType.None;
        }

        /// <summary>
        /// Matches only the exact caption, with case and spaces as written. Any other input gives
        /// the empty string.
        /// </summary>
        public static String GetTypeKey(string typeKey)
        {
            string str = string.Empty;
            try
            {
                if (typeKey == IniFileGenerator.strFileContext)
                {
                    str = IniFileGenerator.CommandType.EditWithPhotosExifEditor.ToString();
                }
                return str;

            }
            catch (Exception ex)
            {
                Logger.Instance.Log("PathHelper::GetTypeKey " + ex.Message);
            }
            return str;
        }

        /// <summary>
        /// Resolves the executable again and returns false, without logging, when it is absent. The
        /// argument is cnmenu= followed directly by the given text, with no quoting.
        /// UseShellExecute false starts the file directly, and CreateNoWindow asks for no console
        /// window.
        /// </summary>
        public static bool LaunchAppWithArgument(string appArguments, IniFileGenerator.CommandType commandType)
        {
            try
            {
                string appPath = new IniFileGenerator().GetAppPath();
                if (!File.Exists(appPath))
                {
                    return false;
                }
                string commandLineArgs = "cnmenu=" + appArguments;//cnmenu
                Logger.Instance.Log("commandLineArgs: " + commandLineArgs);
                using (Process myProcess = Process.Start(new ProcessStartInfo
                {
                    FileName = appPath,
                    Arguments = commandLineArgs,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }))
                if (myProcess != null)
                {
                    Logger.Instance.Log($"Launched process with ID: {myProcess.Id}");
                    return true;
                }
                else
                {
                    Logger.Instance.Log("Process start returned null.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log($"LaunchAppWithArgument Exception: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Matches only ready drives by root, ignoring trailing backslashes and case, so "C:" and
        /// "C:\" both match the C:\ root.
        /// </summary>
        public static bool IsDrive(string path)
        {
            try
            {
                return DriveInfo.GetDrives().Any(d => d.IsReady && string.Equals(d.Name.TrimEnd('\\'), path.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                Logger.Instance.Log("LaunchAppWithArgument Exception: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses the same match and also reports the drive type through driveType. That argument
        /// stays unchanged when no ready drive matches.
        /// </summary>
        public static bool IsDrive(string path, ref DriveType driveType)
        {
            try
            {
                var matchedDrive = DriveInfo.GetDrives().FirstOrDefault(d => d.IsReady && string.Equals(d.Name.TrimEnd('\\'), path.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase));

                if (matchedDrive != null)
                {
                    driveType = matchedDrive.DriveType;

                    if (driveType == DriveType.Fixed)
                    {
                        Logger.Instance.Log("Fixed drive");
                    }
                    else if (driveType == DriveType.Removable)
                    {
                        Logger.Instance.Log("USB/Removable drive");
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log("LaunchAppWithArgument Exception: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// True only when the path parses as an absolute URI that is UNC, as \\server\share\a.jpg
        /// does. C:\a.jpg, or anything that fails to parse, gives false.
        /// </summary>
        public static bool IsNetworkDrive(string path)
        {
            bool isNetworkPath = false;
            try
            {
                Uri pathUri;
                if (Uri.TryCreate(path, UriKind.Absolute, out pathUri))
                {
                    isNetworkPath = pathUri.IsUnc;
                    Logger.Instance.Log($"Is network path: {path}=>{isNetworkPath}");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Log($"IsNetworkDrive of {path} :- ", ex);
            }
            return isNetworkPath;
        }

        /// <summary>
        /// Returns at the first UNC path. Paths that don't parse are skipped, and a null sequence
        /// gives false.
        /// </summary>
        public static bool IsNetworkDrive(IEnumerable<string> SelectedItemPaths)
        {
            bool isNetworkPath = false;
            string path = string.Empty;
            try
            {
                if (SelectedItemPaths != null)
                {
                    foreach (string str in SelectedItemPaths)
                    {
                        Uri pathUri;
                        if (Uri.TryCreate(str, UriKind.Absolute, out pathUri))
                        {
                            path = str;
                            isNetworkPath = pathUri.IsUnc;
                            Logger.Instance.Log($"Is network path: {str}=>{isNetworkPath}");
                            if (isNetworkPath)
                            {
                                // Return true when the first network path is found
                                return true;
                            }
                        }
                    }
                }

                // Return false if no network path was found
            }
            catch (Exception ex)
            {
                Logger.Instance.Log($"IsNetworkDrive of {path} :- ", ex);
            }
            return isNetworkPath;
        }
    }
    internal static class RegistryHelper
    {
        public const string PEE_ISBUSY_STR = "isbusy";
        /// <summary>
        /// Hive-qualified, as Registry.GetValue requires.
        /// </summary>
        public const string VersionIndependentRootRegKey = @"HKEY_CURRENT_USER\Software\Drarotec\PhotosExifEditor";
        /// <summary>
        /// Computed from Application.UserAppDataRegistry, whose name ends in a version segment that
        /// this drops; it is not derived from the constant above.
        /// </summary>
        static public string VersionIndependentRegKey
        {
            get
            {
                string probeKey;
                using (Microsoft.Win32.RegistryKey key = Application.UserAppDataRegistry)
                    probeKey = key.Name;
                return probeKey.Substring(0, probeKey.LastIndexOf(@"\"));
            }
        }

        static public string VersionIndependentRegKeyNoHive
        {
            get
            {
                string probeKey;
                using (Microsoft.Win32.RegistryKey key = Application.UserAppDataRegistry)
                    probeKey = key.Name;
                string vir = probeKey.Substring(0, probeKey.LastIndexOf(@"\"));
                // Also drops the leading hive name, leaving a path relative to HKEY_CURRENT_USER,
                // which OpenSubKey and CreateSubKey take.
                return vir.Substring(vir.IndexOf(@"\") + 1);
            }
        }

        public static object GetUserAppDataRootRegistryValue(string name, object defaultValue)
        {
            Logger.Instance.Log("VersionIndependentRootRegKey=>" + VersionIndependentRootRegKey);
            Logger.Instance.Log("name=>" + name);
            Logger.Instance.Log($"defaultValue=>{defaultValue}");

            // Registry.GetValue returns null when the key itself is missing and defaultValue when
            // only the value is missing. The ?? covers the first case, so absence gives
            // defaultValue either way.
            return Microsoft.Win32.Registry.GetValue(VersionIndependentRootRegKey, name, defaultValue) ?? defaultValue;
        }

        /// <summary>
        /// Creates the key under HKEY_CURRENT_USER when absent, then writes through its
        /// hive-qualified name.
        /// </summary>
        public static void SetUserAppDataRegistryValue(string name, object value, Microsoft.Win32.RegistryValueKind kind)
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(VersionIndependentRegKeyNoHive))
                if (key == null)
                    Microsoft.Win32.Registry.CurrentUser.CreateSubKey(VersionIndependentRegKeyNoHive)?.Dispose();
            Microsoft.Win32.Registry.SetValue(VersionIndependentRegKey, name, value, kind);
        }
    }
    /// <summary>
    /// The type the menu casts the registry flag to. Only eBusy, value 1, disables the menu item.
    /// </summary>
    public enum eAppState
    {
        eNone,
        eBusy,
        eIdle
    }
}
