using UnityEngine;

namespace RoadTrip.Terrain
{
    /// <summary>
    /// Checks for integers to be positive
    /// </summary>
    public class PositiveIntegerAttribute : PropertyAttribute
    {
        public string NegativeLabel { get; private set; }

        public PositiveIntegerAttribute(string negativeLabel)
        {
            NegativeLabel = negativeLabel;
        }
    }
}
