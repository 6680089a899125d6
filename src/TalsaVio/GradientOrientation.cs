/*
 * Gradient orientation: Horizontal by default, or Vertical.
 */
using UnityEngine;

namespace TalsaVio
{
    public enum GradientOrientation
    {
        Horizontal, 
        Vertical
    }
}
