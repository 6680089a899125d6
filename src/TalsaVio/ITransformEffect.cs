/*
 * Transform effect that exposes a local position offset and a local scale factor.
 */
using UnityEngine;


namespace TalsaVio
{
    public interface ITransformEffect
    {
        Vector3 LocalPositionOffset { get; }
        Vector3 LocalScaleFactor { get; }
    }
}
