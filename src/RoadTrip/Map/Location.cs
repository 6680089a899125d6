/*
 * An empty component that declares no fields, properties or methods.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace RoadTrip.Map
{
    public class Location : MonoBehaviour
    {
    }
}
