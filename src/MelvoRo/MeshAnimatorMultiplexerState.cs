/*
 * Multiplexer states: Unknown by default, then Generate and Ready.
 */
namespace MelvoRo
{
    public enum MeshAnimatorMultiplexerState
    {
        Unknown,
        Generate,
        Ready
    }
}
