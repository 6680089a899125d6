// The physics engine's part in a wheel's contact with what it rolls on, which the engine stand-in leaves to
// the host: after each physics step the road under the wheel (a ramp, an airbag or a rumble strip among
// them) hears OnCollisionEnter2D when the wheel comes onto it, OnCollisionStay2D while it rolls on it and
// OnCollisionExit2D when it leaves.
using System.Collections;
using RoadTrip.Driving;
using UnityEngine;

namespace RoadTrip.Example
{
    public class WheelContact : MonoBehaviour
    {
        private IEnumerator Start()
        {
            VehicleWheel wheel = GetComponent<VehicleWheel>();
            VehicleController vehicle = GetComponentInParent<VehicleController>();
            Rigidbody2D body = vehicle.Rigidbody;
            Collider2D touching = null;
            while (true)
            {
                yield return new WaitForFixedUpdate();
                Collider2D under = wheel.IsCollidingWithRoad ? wheel.Road.collider : null;
                if (touching && touching != under)
                {
                    EngineLoop.SendMessage(touching.gameObject, "OnCollisionExit2D", new Collision2D(wheel.Collider, body.velocity));
                }
                if (under)
                {
                    // The contact's normal points from the wheel into the surface, along the road's slope.
                    Vector2 road = vehicle.Body.RoadVector.x < 0f ? -vehicle.Body.RoadVector : vehicle.Body.RoadVector;
                    var contact = new ContactPoint2D { point = wheel.Road.point, normal = new Vector2(road.y, -road.x) };
                    string message = under == touching ? "OnCollisionStay2D" : "OnCollisionEnter2D";
                    EngineLoop.SendMessage(under.gameObject, message, new Collision2D(wheel.Collider, body.velocity, contact));
                }
                touching = under;
            }
        }
    }
}
