/*
 * Pushes vehicle wheels along this ramp's surface while they touch it. Each physics step of
 * contact, it averages the contact normals, turns the result into a tangent, and adds an impulse
 * along it. The object must be named "Left" or "Right", and the wheel must be moving in the
 * matching direction.
 */
using UnityEngine;

namespace RoadTrip
{
    /// <summary>
    /// Makes boosts to the vehicles
    /// </summary>
    public class StuntRamp : MonoBehaviour
    {
        private void OnCollisionStay2D(Collision2D collision)
        {
            if (collision.gameObject.layer == LayerMask.NameToLayer("VehicleWheel"))
            {
                Vector2 averageNormal = GetAverageNormal(collision.contacts);
                // The tangent is the normal turned a quarter turn anticlockwise, so (0, 1) becomes
                // (-1, 0).
                Vector2 boostDirection = new Vector2(averageNormal.y, -averageNormal.x) * -1;

                // A "Left" ramp boosts only wheels moving toward +x, and a "Right" ramp only those
                // moving toward -x, pushing the opposite way.
                if (name == "Left" && collision.rigidbody.velocity.x > 0)
                {
                    collision.rigidbody.AddForce(boostDirection * 100, ForceMode2D.Impulse);
                }

                if (name == "Right" && collision.rigidbody.velocity.x < 0)
                {
                    collision.rigidbody.AddForce(boostDirection * -100, ForceMode2D.Impulse);
                }
            }
        }

        private Vector2 GetAverageNormal(ContactPoint2D[] contacts)
        {
            Vector2 sum = Vector2.zero;

            foreach (var contact in contacts)
            {
                sum += contact.normal;
            }

            return sum / contacts.Length;
        }
    }
}
