/*
 * Scene map mode: Editor by default, or Player.
 */
namespace SolsaRel.Scenes
{
    public enum SceneMapMode
    {
        Editor,
        Player
    }
}
