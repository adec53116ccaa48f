namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems
{
    /// <summary>
    /// The operating system's controllers the launcher uses.
    /// </summary>
    public interface IOperatingSystemControllers
    {
        IProcessController ProcessController { get; }

        ISystemKeyboards SystemKeyboards { get; }
    }

    public interface IProcessController
    {
        /// <summary>
        /// True when another launcher process runs; this one then shuts down.
        /// </summary>
        bool IsAlreadyRunning();
    }

    public interface ISystemKeyboards
    {
        void CloseTouchKeyboard();
    }
}
