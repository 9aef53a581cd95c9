/*
 * Declares only enumerations and no logic; each member takes its implicit value from its position,
 * starting at zero, so reordering members changes any stored numeric values.
 */
namespace AFFilter
{
    public enum TargetWindow
    {
        /// <summary>
        /// Being first, None is the default value of a TargetWindow field.
        /// </summary>
        None,
        Drop,
        Extend
    }

    public enum FileTarget
    {
        FullPath,
        Folder,
        DirectFolder,
        FileName,
        Extension
    }

    public enum FilterAction
    {
        Append,
        Filtered
    }

    public enum FolderCheck
    {
        Ignore,
        Only,
        IncBelow

    }

    public enum SymbolAs
    {
        WildCard,
        Regex
    }

    public enum DateTarget
    {
        Creation,
        LastWrite
    }

    public enum SizeUnit
    {
        KB,
        MB,
        GB
    }

    public enum DropWindowSize
    {
        Small,
        Midium,
        Large
    }
}
