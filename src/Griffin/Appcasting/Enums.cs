using System;

namespace Griffin.Appcasting
{
    /// <summary>
    /// Gets a response from the user when you click "Update Now"
    /// </summary>
    public enum UpdateDialogResult
    {
        /// <summary>
        /// No user response
        /// </summary>
        None = 0,
        /// <summary>
        /// User skipped this version
        /// </summary>
        SkipThisVersion,
        /// <summary>
        /// User wants us to remind update later
        /// </summary>
        RemindMeLater,
        /// <summary>
        /// User initiated update.
        /// </summary>
        InstallUpdate,
    };
    /// <summary>
    /// Sets how to restart the application once the update has been sent
    /// </summary>
    [FlagsAttribute]
    public enum RESTART_Flags : uint
    {
        /// <summary>
        /// Tells us not to restart the application.
        /// </summary>
        None = 0,
        /// <summary>
        /// Tells Vista not to display crash information about the update
        /// </summary>
        NO_CRASH = 1, // If the application crashes after being restarted, Windows will not consider the restart for crash recovery services.
        /// <summary>
        /// Tells Vista not to display unresponsive information about the update
        /// </summary>
        NO_HANG = 2, // If the application becomes unresponsive after being restarted, Windows will not restart the application.
        /// <summary>
        /// Tells Vista not to restart after the restart interval is passed.
        /// </summary>
        NO_PATCH = 4, // If the application is still executing when the restart interval expires, Windows will not terminate the application to perform the update.
        /// <summary>
        /// Tells Vista not to restart the application if needed during update (doesn't prevent restart never)
        /// </summary>
        NO_REBOOT = 8 // If the client computer needs to be restarted to finish installing the update, Windows will not restart the client computer.
    };
    /// <summary>
    /// Gets a response from the user when you download an update.
    /// </summary>
    public enum DownloadCompletePrompt
    {
        /// <summary>
        /// Wait doing nothing
        /// </summary>
        None,
        /// <summary>
        /// Close application
        /// </summary>
        Close,
        /// <summary>
        /// Silent install (not supported)
        /// </summary>
        Install,
        /// <summary>
        /// Close application and relaunch
        /// </summary>
        InstallAndRelaunch,
    };
}
