// The physics engine's part in a body's contact with the road, which the engine stand-in leaves to the
// host: after each physics step a moving body that has come down onto the road is set on it and stopped,
// as the road's collider and friction would stop it, and the body hears OnCollisionEnter2D when it lands
// and OnCollisionExit2D when it leaves. Kinematic bodies, which Unity does not stop against the road, pass.
using System.Collections;
using UnityEngine;

namespace RoadTrip.Example
{
    public class RoadContact : MonoBehaviour
    {
        private const float Tolerance = 0.01f;

        private Collider2D m_Road;

        private IEnumerator Start()
        {
            Rigidbody2D body = GetComponent<Rigidbody2D>();
            Collider2D collider = GetComponent<Collider2D>();
            while (true)
            {
                yield return new WaitForFixedUpdate();
                Bounds bounds = collider.bounds;
                RaycastHit2D road = Physics2D.Raycast(new Vector2(bounds.center.x, bounds.max.y), -Vector2.up, float.PositiveInfinity, 1 << RoadTrip.LayerMask.NameToLayer("Road"));
                float depth = road.collider ? road.point.y - bounds.min.y : float.NegativeInfinity;
                bool touching = !body.isKinematic && depth > -Tolerance && body.velocity.y <= 0f;
                Vector2 velocity = body.velocity;
                if (touching)
                {
                    transform.position += Vector3.up * Mathf.Max(depth, 0f);
                    body.velocity = Vector2.zero;
                }
                if (touching && !m_Road)
                {
                    m_Road = road.collider;
                    EngineLoop.SendMessage(gameObject, "OnCollisionEnter2D", new Collision2D(m_Road, -velocity, new ContactPoint2D { point = road.point, normal = Vector2.up }));
                }
                else if (!touching && m_Road)
                {
                    EngineLoop.SendMessage(gameObject, "OnCollisionExit2D", new Collision2D(m_Road, -velocity));
                    m_Road = null;
                }
            }
        }
    }
}
