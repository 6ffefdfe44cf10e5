using System;
using System.IO;

namespace BridgeCheckerService
{
    /// <summary>
    /// The all-users desktop and start menu folders where the installer puts its shortcuts. Where
    /// the OS has no common folder (Mono on Linux) the user's desktop and the shared applications
    /// folder stand for them.
    /// </summary>
    public static class GetDesktopPath
    {
        public static string GetAllUsersDesktopFolderPath()
        {
            return GetSharedDesktop();
        }

        public static string GetSharedDesktop()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            return desktop.Length > 0 ? desktop : Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)).FullName;
        }

        public static string GetCommonStartMenuFolderPath()
        {
            string startMenu = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
            return startMenu.Length > 0 ? startMenu : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "applications");
        }
    }
}
