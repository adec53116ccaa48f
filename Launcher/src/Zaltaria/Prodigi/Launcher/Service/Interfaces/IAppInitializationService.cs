namespace Zaltaria.Prodigi.Launcher.Service.Interfaces
{
    /// <summary>
    /// What the launcher checks and does once at start: the licence agreement and the desktop
    /// shortcut.
    /// </summary>
    public interface IAppInitializationService
    {
        bool IsLicenseAccepted();

        bool IsShortcutCreated();

        void SaveLicenseAgreementValue(bool isAccepted);

        void CreateShortcut();

        void DeleteShortcut();
    }

    /// <summary>
    /// The background job scheduler; the launcher shuts it down on exit when one is registered.
    /// </summary>
    public interface IQuartzSchedulerService
    {
        void Shutdown(bool waitForJobsToComplete);
    }
}
