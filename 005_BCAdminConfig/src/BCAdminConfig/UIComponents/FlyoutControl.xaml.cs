/*
 * Declares the three message styles used when showing a flyout.
 */
using BridgeChecker;
using MahApps.Metro.Controls;
using System.Windows;

namespace BCAdminConfig.UIComponents
{
    public enum FlyoutMessageStyle
    {
        Error,
        Warning,
        Info
    }
}
