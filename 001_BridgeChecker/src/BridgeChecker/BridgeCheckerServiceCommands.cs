namespace BridgeChecker
{
    /// <summary>
    /// Custom commands sent to the service "BridgeCheckerservice" with
    /// ServiceController.ExecuteCommand (custom commands are 128-255; 143 asks the service to
    /// reload the predefined adapter list).
    /// </summary>
    public enum BridgeCheckerServiceCommands
    {
        UPDATE_LATEST_SETTINGS = 140,
        IS_ADAPTERS_UPDATED = 141,
        ADAPTER_CHANGED = 142
    }
}
