/*
 * Photo preset contract: a settable photo width and height plus a post-render hook.
 */
using UnityEngine;


namespace DradeFen.Presets
{
    public interface IPhotoPreset
    {
        int PhotoHeight { get; set; }
        int PhotoWidth { get; set; }

        void OnPostRender( RenderTexture renderTexture, Transform camera );
    }
}
