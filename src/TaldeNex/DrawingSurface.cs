namespace TaldeNex
{
    /// <summary>
    /// The canvas that drawing tools render to and take touches from.
    /// </summary>
    public class DrawingSurface
    {
    }
}
