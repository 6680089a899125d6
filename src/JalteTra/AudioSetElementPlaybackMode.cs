/*
 * Playback mode for an audio set element: PlayOnce by default, or Loop.
 */
namespace JalteTra
{
    public enum AudioSetElementPlaybackMode
    {
        PlayOnce,
        Loop
    }
}
