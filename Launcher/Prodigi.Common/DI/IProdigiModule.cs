namespace Zaltaria.Prodigi.ProdigiCommon.DI
{
    /// <summary>
    /// Marks a class that registers a part of the program with the container. Each module has two
    /// static methods: RegisterEssentialTypes (at application start) and RegisterTypes (once the
    /// main window is activated).
    /// </summary>
    public interface IProdigiModule
    {
    }
}
