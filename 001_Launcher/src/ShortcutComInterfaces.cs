using System.Runtime.InteropServices;

/// <summary>
/// The shell's shortcut maker, late bound (IDispatch): CreateShortcut gives the shortcut at the
/// path, which is written once its properties are set.
/// </summary>
[ComImport]
[Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IShortcutPersistFile
{
    [DispId(1002)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object CreateShortcut([MarshalAs(UnmanagedType.BStr)] string pathLink);
}

/// <summary>
/// A shortcut's properties: Path is the target, Caption the description text, Description the
/// icon location; Refresh saves it.
/// </summary>
[ComImport]
[Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IComPropertyBag
{
    [DispId(1005)]
    string Path { get; set; }

    [DispId(1001)]
    string Caption { get; set; }

    [DispId(1003)]
    string Description { get; set; }

    [DispId(2001)]
    void Refresh();
}
