using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TalveLio
{
    /// <summary>
    /// Runs coroutines on an owner under a name, so that one of each name runs at a time and it can be stopped by name.
    /// </summary>
    public class CoroutineHelper
    {
        #region Member Variables
        private readonly MonoBehaviour m_Owner;
        private readonly Dictionary<string, IEnumerator> m_Running = new Dictionary<string, IEnumerator>();
        #endregion

        #region Class Methods
        public CoroutineHelper(MonoBehaviour owner)
        {
            m_Owner = owner;
        }

        /// <summary>
        /// Starts the routine under the key, stopping the one that runs under that key first.
        /// </summary>
        public Coroutine StartCoroutine(string key, IEnumerator routine)
        {
            StopCoroutine(key);
            IEnumerator run = Run(key, routine);
            m_Running[key] = run;
            return m_Owner.StartCoroutine(run);
        }

        public void StopCoroutine(string key)
        {
            if (m_Running.TryGetValue(key, out IEnumerator run))
            {
                m_Running.Remove(key);
                m_Owner.StopCoroutine(run);
            }
        }

        private IEnumerator Run(string key, IEnumerator routine)
        {
            yield return routine;
            m_Running.Remove(key);
        }
        #endregion
    }
}
