/*
 * Makes the handheld device vibrate once each time an object on the VehicleWheel layer starts
 * touching this collider.
 */
using UnityEngine;

namespace RoadTrip.Terrain
{
    /// <summary>
    /// Makes vibration
    /// </summary>
    public class RoadVibrate : MonoBehaviour
    {
        #region MonoBehaviour Methods
        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.gameObject.layer == LayerMask.NameToLayer("VehicleWheel"))
            {
                Handheld.Vibrate();
            }
        }
        #endregion
    }
}
