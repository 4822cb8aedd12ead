namespace FensaRix.Classes
{
    /// <summary>
    /// Raised by a page's Module Type combo with the chosen index.
    /// </summary>
    public delegate void ModuleTypeDelegate(int index);

    /// <summary>
    /// The four calibration nudges CyclopsFlashProc.SetCalNudge sends.
    /// </summary>
    public enum CalNudge
    {
        Earlier_Warnings,
        Later_Warnings,
        Later_Left,
        Later_Right
    }

    /// <summary>
    /// The Module Type combo's index.
    /// </summary>
    public enum SafeTrackType
    {
        SafeTrack3 = 0,
        SafeTrack3_Plus = 1,
        SafeTrack4 = 2
    }

    /// <summary>
    /// Transfer types of Commands.Send.
    /// </summary>
    public enum SafeTrakCommand
    {
        RESET_DSP = 1
    }
}
