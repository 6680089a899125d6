/*
 * Internal serializable line vertex that pairs a color with a 2D position.
 */
using System;
using UnityEngine;


namespace TaldeNex
{
    [Serializable]
    internal struct LineVertex
    {
        [SerializeField]
        public Color    Color;
        [SerializeField]
        public Vector2  Position;
    }
}
