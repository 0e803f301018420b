/*
 * Stand-in for SharpShell, which the NuGet registry here does not serve. It holds only what
 * PEEExt and the host use: the COM association attributes, and a context-menu base class that
 * keeps the selected paths the shell hands in and asks the handler for its menu. It decides
 * nothing for the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        AllFiles,
        AllDrives,
        DirectoryBackground
    }

    /// <summary>
    /// Names what the shell offers the handler for; registration reads it, nothing here does.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType)
        {
        }
    }
}

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu
    {
        public IEnumerable<string> SelectedItemPaths { get; private set; } = Enumerable.Empty<string>();

        protected abstract bool CanShowMenu();

        protected abstract ContextMenuStrip CreateMenu();

        /// <summary>
        /// The shell hands in the paths of the items the user right-clicked.
        /// </summary>
        public void SelectItems(IEnumerable<string> paths)
        {
            SelectedItemPaths = paths.ToList();
        }

        /// <summary>
        /// The shell asks for the menu: CanShowMenu first, and CreateMenu only when it said true;
        /// null means no menu.
        /// </summary>
        public ContextMenuStrip QueryMenu()
        {
            return CanShowMenu() ? CreateMenu() : null;
        }
    }
}
