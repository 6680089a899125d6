/*
 * Read-only touch with a phase and a 2D position.
 */
using UnityEngine;


namespace PelneTra
{
    public interface ITouch
    {
        /// <summary>
        /// Inside this namespace, TouchPhase binds to PelneTra.TouchPhase, not UnityEngine's.
        /// </summary>
        TouchPhase Phase { get; }
        Vector2 Position { get; }
    }
}
