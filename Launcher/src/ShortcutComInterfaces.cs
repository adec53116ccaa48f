using System.Runtime.InteropServices;

/// <summary>
/// The shell's shortcut maker, late bound (IDispatch): CreateShortcut gives the shortcut at the
/// path, which is written once its properties are set.
/// </summary>
[ComImport]
[Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IWshShell
{
    [DispId(1002)]
    [return: MarshalAs(UnmanagedType.IDispatch)]
    object CreateShortcut([MarshalAs(UnmanagedType.BStr)] string pathLink);
}

/// <summary>
/// A shortcut's properties: TargetPath, Description and IconLocation; Save writes it.
/// </summary>
[ComImport]
[Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface IWshShortcut
{
    [DispId(1005)]
    string TargetPath { get; set; }

    [DispId(1001)]
    string Description { get; set; }

    [DispId(1003)]
    string IconLocation { get; set; }

    [DispId(2001)]
    void Save();
}
