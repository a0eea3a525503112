/*
 * Media playback and volume commands numbered 0 to 5; Unknown is 6.
 */
namespace HWiNFO_Monitor.Services.CommProtocol
{
    public enum AudioControlCommand
    {
        PreviousTrack = 0,
        NextTrack = 1,
        PlayPause = 2,
        VolumeUp = 3,
        VolumeDown = 4,
        Mute = 5,
        Unknown = 6
    }
}
