/*
 * Does Explorer's part, which can't run here: hands the paths on the command line to a PEEExt,
 * asks for its menu, prints the items and clicks each enabled one as a user would.
 */
using System;
using System.Windows.Forms;
using PEEExtention;

static class Program
{
    static void Main(string[] args)
    {
        var extension = new PEEExt();
        extension.SelectItems(args);
        ContextMenuStrip menu = extension.QueryMenu();
        if (menu == null)
        {
            Console.WriteLine("no menu");
            return;
        }
        foreach (ToolStripItem item in menu.Items)
        {
            Console.WriteLine(item is ToolStripSeparator ? "----" : $"{item.Text} (enabled={item.Enabled})");
        }
        foreach (ToolStripItem item in menu.Items)
        {
            if (item is ToolStripMenuItem && item.Enabled)
            {
                item.PerformClick();
            }
        }
    }
}
