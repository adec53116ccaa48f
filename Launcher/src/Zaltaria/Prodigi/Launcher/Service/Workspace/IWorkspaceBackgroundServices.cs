using System;

namespace Zaltaria.Prodigi.Launcher.Service.Workspace
{
    /// <summary>
    /// The workspace's background recognition of images; disposed on exit when one is registered.
    /// </summary>
    public interface IWorkspaceBackgroundOcrService : IDisposable
    {
    }

    /// <summary>
    /// The workspace's background conversion of documents; disposed on exit when one is registered.
    /// </summary>
    public interface IWorkspaceBackgroundDocxService : IDisposable
    {
    }
}
