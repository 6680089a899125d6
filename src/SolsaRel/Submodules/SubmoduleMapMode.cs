/*
 * Serializable submodule map mode: Editor by default, or Player.
 */
using System;


namespace SolsaRel.Submodules
{
    [Serializable]
    public enum SubmoduleMapMode
    {
        Editor,
        Player
    }
}
