// The physics engine's part in a trigger, which the engine stand-in leaves to the host: after each physics
// step the trigger's scripts hear OnTriggerEnter2D, OnTriggerStay2D and OnTriggerExit2D for each solid
// collider whose box overlaps the trigger's.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RoadTrip.Example
{
    public class TriggerContact : MonoBehaviour
    {
        private readonly HashSet<Collider2D> m_Inside = new HashSet<Collider2D>();

        private IEnumerator Start()
        {
            Collider2D trigger = GetComponent<Collider2D>();
            while (true)
            {
                yield return new WaitForFixedUpdate();
                var now = new HashSet<Collider2D>();
                foreach (Collider2D other in Object.FindObjectsOfType<Collider2D>())
                {
                    if (other != trigger && !other.isTrigger && trigger.bounds.Intersects(other.bounds)) now.Add(other);
                }
                foreach (Collider2D other in now)
                {
                    EngineLoop.SendMessage(gameObject, m_Inside.Contains(other) ? "OnTriggerStay2D" : "OnTriggerEnter2D", other);
                }
                foreach (Collider2D other in m_Inside)
                {
                    if (!now.Contains(other)) EngineLoop.SendMessage(gameObject, "OnTriggerExit2D", other);
                }
                m_Inside.Clear();
                m_Inside.UnionWith(now);
            }
        }
    }
}
