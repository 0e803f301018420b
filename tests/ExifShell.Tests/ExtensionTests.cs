/*
 * Tests drive PEEExt as the shell would, selecting paths and then asking for the menu, and also
 * check the helpers it relies on: the extension rule, the caption-to-command lookup, the
 * settings-file writer and the logger. Each test instance gets its own temp folder, created in the
 * constructor and removed in Dispose. Tests that change the registry busy flag or the CONFIG
 * variable put the previous value back in a finally block.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using PEEExtention;
using PEEExtention.Helper;
using Xunit;

// One class, so that the test changing the busy flag in the registry runs alone.
public class ExtensionTests : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so every instance has a folder name that
    /// no other instance shares.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public ExtensionTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        // Recursive delete, because NewFile and LogText leave files and subfolders behind.
        Directory.Delete(folder, true);
    }

    string NewFile(string name)
    {
        string path = Path.Combine(folder, name);
        // The empty content matters, since the taken-name test later checks the file is still
        // empty.
        File.WriteAllText(path, "");
        return path;
    }

    /// <summary>
    /// Keeps the host's order, SelectItems before QueryMenu, and a null result means no menu at
    /// all.
    /// </summary>
    static ContextMenuStrip Menu(params string[] paths)
    {
        var extension = new PEEExt();
        extension.SelectItems(paths);
        return extension.QueryMenu();
    }

    [Fact]
    public void ExistingJpgGetsOneEnabledItemBetweenSeparators()
    {
        ToolStripItemCollection items = Menu(NewFile("a.jpg")).Items;
        Assert.Equal(3, items.Count);
        Assert.IsType<ToolStripSeparator>(items[0]);
        Assert.IsType<ToolStripSeparator>(items[2]);
        Assert.Equal(IniFileGenerator.strFileContext, items[1].Text);
        Assert.True(items[1].Enabled);
        Assert.NotNull(items[1].Image);
    }

    [Fact]
    public void NoMenuForTxtFirstEmptySelectionOrUncPath()
    {
        // A .txt first in the selection blocks the menu even though a .jpg follows.
        Assert.Null(Menu(NewFile("a.txt"), NewFile("b.jpg")));
        Assert.Null(Menu());
        Assert.Null(Menu(@"\\server\share\a.jpg"));
    }

    [Fact]
    public void BusyFlagDisablesTheItem()
    {
        string key = RegistryHelper.VersionIndependentRootRegKey;
        // Null is returned when the value is absent, and that null decides in the finally block
        // whether to restore or delete.
        object old = Registry.GetValue(key, RegistryHelper.PEE_ISBUSY_STR, null);
        Registry.SetValue(key, RegistryHelper.PEE_ISBUSY_STR, 1, RegistryValueKind.DWord);
        try
        {
            Assert.False(Menu(NewFile("a.jpg")).Items[1].Enabled);
        }
        finally
        {
            // With no earlier value, the flag is deleted: the text after the first backslash is
            // the subkey path, opened writable under CurrentUser.
            if (old != null)
                Registry.SetValue(key, RegistryHelper.PEE_ISBUSY_STR, old);
            else
                Registry.CurrentUser.OpenSubKey(key.Substring(key.IndexOf('\\') + 1), true).DeleteValue(RegistryHelper.PEE_ISBUSY_STR);
        }
    }

    [Fact]
    public void ExtensionRuleKeepsTheDotAndIgnoresCase()
    {
        Assert.True(PathHelper.IsExtentionSupported(".JPG"));
        // The rule needs the leading dot, so a bare "jpg" is refused.
        Assert.False(PathHelper.IsExtentionSupported("jpg"));
        Assert.False(PathHelper.IsExtentionSupported(null));
    }

    [Fact]
    public void CaptionGivesItsCommandAndAnythingElseNone()
    {
        Assert.Equal(IniFileGenerator.CommandType.EditWithPhotosExifEditor, PathHelper.GetCommandId(IniFileGenerator.strFileContext));
        Assert.Equal(IniFileGenerator.CommandType.None, PathHelper.GetCommandId("Edit With Something"));
        Assert.Equal(IniFileGenerator.CommandType.None, PathHelper.GetCommandId(" "));
    }

    [Fact]
    public void ClickWritesTheSettingsFileInSelectionOrder()
    {
        string name = new IniFileGenerator(folder).ProcessCmdArgumentGenerate(IniFileGenerator.CommandType.EditWithPhotosExifEditor, new[] { "/x/a.jpg", "/x/b.png" });
        // Only a bare file name comes back, and the file itself lies in the folder given to the
        // constructor.
        Assert.Equal(Path.GetFileName(name), name);
        Assert.Equal(new[] { "[Command]", "commandtype=0", "", "[Files]", "File1=/x/a.jpg", "File2=/x/b.png" }, File.ReadAllLines(Path.Combine(folder, name)));
    }

    [Fact]
    public void TakenSettingsFileNameGivesNAAndKeepsTheFile()
    {
        string taken = NewFile("taken.ini");
        // The name factory returns a name that already exists, so the writer answers "NA", and the
        // next line shows the existing file was left untouched.
        Assert.Equal("NA", new IniFileGenerator(folder, () => "taken.ini").ProcessCmdArgumentGenerate(IniFileGenerator.CommandType.EditWithPhotosExifEditor, new[] { "/x/a.jpg" }));
        Assert.Equal("", File.ReadAllText(taken));
    }

    string LogText(string name, Action<Logger> write)
    {
        string dir = Path.Combine(folder, name);
        // The log file is read only after the using block has disposed the logger.
        using (var logger = new Logger(dir))
            write(logger);
        return File.ReadAllText(Path.Combine(dir, "peecmh.log"));
    }

    [Fact]
    public void LogLineWithDetailReachesTheFile()
    {
        Assert.Contains("hello detail", LogText("log", l => l.Log("hello", new Exception("detail"))));
    }

    [Fact]
    public void DebugLogWritesOnlyWhenConfigIsDebug()
    {
        string config = Environment.GetEnvironmentVariable("CONFIG");
        try
        {
            Environment.SetEnvironmentVariable("CONFIG", "DEBUG");
            Assert.Contains("dbg", LogText("debug", l => l.DebugLog("dbg")));
            // Setting the variable to null removes it, which stands for a non-debug run.
            Environment.SetEnvironmentVariable("CONFIG", null);
            Assert.DoesNotContain("dbg", LogText("release", l => l.DebugLog("dbg")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("CONFIG", config);
        }
    }
}
