/*
 * Implements the shell context-menu handler. The shell first calls CanShowMenu, which loads the
 * busy flag from the registry into appState. That call accepts a non-empty selection with no UNC
 * path whose first item has a supported image extension. CreateMenu then builds a fresh menu and
 * adds one item only when the first path is an existing file with a supported extension; the item
 * is disabled while appState reads busy. Clicking the item turns its caption into a command,
 * writes the selection to a settings file and starts the editor with that file's name.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PEEExtention;
using PEEExtention.Helper;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using ExifShell.Properties;
using System.IO;


namespace PEEExtention
{
    /// <summary>
    /// The PEEExt is a shell context menu extension,
    /// implemented with SharpShell. It adds an edit menu item
    /// for supported image files.
    /// </summary>
    [ComVisible(true)]
    [Guid("D96458D1-8549-4661-9611-154AD44101A4")]
    [ClassInterface(ClassInterfaceType.None)]
    [COMServerAssociation(AssociationType.AllFiles)]
    [COMServerAssociation(AssociationType.AllDrives)]
    [COMServerAssociation(AssociationType.DirectoryBackground)]
    public class PEEExt : SharpContextMenu
    {
        /// <summary>
        /// Set in CanShowMenu and read through IsAppBusy during CreateMenu, so it reflects the
        /// registry as of the latest CanShowMenu call. Before that call it stays eIdle.
        /// </summary>
        Helper.eAppState appState = Helper.eAppState.eIdle;
        /// <summary>
        /// Replaced at the start of each CreateMenu. IsAppBusy and CreateEditMenu act on whichever
        /// strip is current.
        /// </summary>
        ContextMenuStrip menu = new ContextMenuStrip();

        /// <summary>
        /// Determines whether this instance can a shell context menu.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance should show a shell context menu; otherwise, <c>false</c>.
        /// </returns>
        protected override bool CanShowMenu()
        {
            try
            {
                // A missing key or value yields eNone, which counts as not busy. A stored number
                // converts to the enum by value, so 1 gives eBusy. A value of another type throws
                // here, and the catch hides the menu.
                appState = (Helper.eAppState)Helper.RegistryHelper.GetUserAppDataRootRegistryValue(Helper.RegistryHelper.PEE_ISBUSY_STR, Helper.eAppState.eNone);
                Logger.Instance.Log($"SelectedItemPaths={SelectedItemPaths.Count()},AppState={appState}");

                //No support of network drive scan
                if (SelectedItemPaths.Count() > 0 && !Helper.PathHelper.IsNetworkDrive(SelectedItemPaths))
                {
                    if (Helper.PathHelper.IsExtentionSupported(Path.GetExtension(SelectedItemPaths.ElementAt(0))))
                    {
                        Logger.Instance.Log($"CanShowMenu=>true");
                        return true;
                    }
                    return false;

                }
                Logger.Instance.Log($"CanShowMenu=>false");
                return false;
            }
            catch (Exception e)
            {
                // Any exception hides the menu instead of reaching the shell.
                Logger.Instance.Log("EditSPE::CanShowMenu()", e);
            }
            return false;
        }

        /// <summary>
        /// Besides returning the answer, it enables or disables the whole current menu strip to
        /// match.
        /// </summary>
        bool IsAppBusy()
        {
            if (appState == Helper.eAppState.eBusy)
            {
                Logger.Instance.Log("App is busy.");
                menu.Enabled = false;
                return true;
            }
            Logger.Instance.Log("App is not busy.");
            menu.Enabled = true;
            return false;
        }

        /// <summary>
        /// Creates the context menu. This can be a single menu item or a tree of them.
        /// </summary>
        /// <returns>
        /// The context menu for the shell context menu.
        /// </returns>
        protected override ContextMenuStrip CreateMenu()
        {
            menu = new ContextMenuStrip();
            try
            {
                if (SelectedItemPaths == null || !SelectedItemPaths.Any())
                {
                    Logger.Instance.Log("CreateMenu::SelectedItemPaths is null or empty.");
                    return menu;
                }
                string selectedPath = SelectedItemPaths.First();

                if (string.IsNullOrWhiteSpace(selectedPath))
                {
                    Logger.Instance.Log("CreateMenu::SelectedPath is null or whitespace.");
                    return menu;
                }
                // Verify file existence before trying file-specific extension logic.
                if (System.IO.File.Exists(selectedPath))
                {
                    string fileExtension = Path.GetExtension(selectedPath);
                    if (!string.IsNullOrEmpty(fileExtension) && Helper.PathHelper.IsExtentionSupported(fileExtension))
                    {
                        Logger.Instance.Log("any File");
                        return CreateEditMenu();
                    }
                }
                else
                {
                    Logger.Instance.Log("CreateMenu::File does not exist: " + selectedPath);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Log("EditSPE::CreateMenu()", e);
            }
            // An empty strip adds nothing to the shell menu.
            return menu;
        }

        /// <summary>
        /// The caption is also the command key: GenerateDo removes its spaces and looks it up in
        /// CommandMap. Changing the text without the map makes the click do nothing.
        /// </summary>
        private ContextMenuStrip CreateEditMenu()
        {
            //  Create a new item.
            ToolStripMenuItem item = new ToolStripMenuItem
            {
                // Set the text.
                Text = IniFileGenerator.strFileContext,
                // Set the image.
                Image = Resources.Exif1,
                Enabled = (!IsAppBusy())
            };

            // Add a handler.
            item.Click += GenerateDo;

            // Add the item.
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(item);

            // Add another separator.
            menu.Items.Add(new ToolStripSeparator());

            // Return the menu.
            return menu;
        }
        private void GenerateDo(object sender, EventArgs e)
        {
            IniFileGenerator generator = null;

            try
            {
                // Get the item that was clicked.
                if (!(sender is ToolStripMenuItem item))
                {
                    return;
                }

                //  Convert the item text to a command.
                string caption = item.Text;
                // The caption, minus its spaces, matches the EditWithPhotosExifEditor key and maps
                // to value 0. An unmatched caption gives None, and the click returns with nothing
                // done.
                IniFileGenerator.CommandType command = Helper.PathHelper.GetCommandId(caption);
                // Determine if the command is valid based on the item text
                if (command == IniFileGenerator.CommandType.None)
                    return;
                Logger.Instance.Log("Command==" + caption);
                if (SelectedItemPaths == null || !SelectedItemPaths.Any())
                {
                    Logger.Instance.Log("GenerateDo::SelectedItemPaths is null or empty.");
                    return;
                }
                generator = new IniFileGenerator();

                // This checks only that a path string was built. LaunchAppWithArgument checks that
                // the file exists.
                string AppPath = generator.GetAppPath();
                if (string.IsNullOrEmpty(AppPath))
                {
                    Logger.Instance.Log("GenerateDo::App path is null or empty.");
                    return;
                }
                Logger.Instance.Log("GenerateDo::AppPath=>" + AppPath);
                // The settings file is written before the launch is tried, and only its bare name
                // is passed on. If writing fails, the string NA is passed instead.
                Helper.PathHelper.LaunchAppWithArgument(generator
                                                            .ProcessCmdArgumentGenerate(command,
                                                                                        SelectedItemPaths),
                                                        command);
            }

            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the shell never sees them.
                Logger.Instance.Log("SDDPExt::GenerateDo()", ex);
            }
        }
    }
}
