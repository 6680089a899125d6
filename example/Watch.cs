// Prints a line whenever a watched value of the game changes, checked at the end of each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoadTrip.Example
{
    public class Watch : MonoBehaviour
    {
        private readonly List<Tuple<string, Func<object>>> m_Values = new List<Tuple<string, Func<object>>>();
        private readonly Dictionary<string, string> m_Last = new Dictionary<string, string>();

        /// <summary>Watches a value from the object's frames on, printing it under the label when it changes.</summary>
        public static void Add(GameObject go, string label, Func<object> value)
        {
            Watch watch = go.GetComponent<Watch>();
            if (!watch) watch = go.AddComponent<Watch>();
            watch.m_Values.Add(Tuple.Create(label, value));
        }

        private void LateUpdate()
        {
            foreach (var watched in m_Values)
            {
                string now = Convert.ToString(watched.Item2());
                if (m_Last.TryGetValue(watched.Item1, out string last) && last == now) continue;
                m_Last[watched.Item1] = now;
                Program.Print(watched.Item1 + ": " + now);
            }
        }
    }
}
