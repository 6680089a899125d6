/*
 * Audio set element kind: AudioClip, which is the default, or AudioSource.
 */
namespace JalteTra
{
    public enum AudioSetElementType
    {
        AudioClip,
        AudioSource
    }
}
