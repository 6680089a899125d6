/*
 * Audio manager states; only Unknown, the default, and Quit are defined.
 */
namespace JalteTra
{
    public enum AudioManagerState
    {
        Unknown,
        Quit
    }
}
