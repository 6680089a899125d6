/*
 * Element with a settable DepthGroup and a read-only Transform.
 */
using UnityEngine;


namespace TalveLio
{
    public interface IDepthGroupElement
    {
        DepthGroup DepthGroup       { get; set; }

        Transform Transform         { get; }
    }
}
