namespace HWiNFO_Monitor.Models.Enums
{
    /// <summary>
    /// What the window's close button does; Exit comes first, so no settings file means a plain
    /// close.
    /// </summary>
    public enum CloseAction
    {
        Exit,
        MinimizeToTray
    }
}
