/*
 * Resource map mode: Editor, the zero default, or Player.
 */
namespace SolsaRel.Resources
{
    public enum ResourceMapMode
    {
        Editor,
        Player
    }
}
