/*
 * A serializable scene reference that holds only a Guid string, which can be read and set.
 */
using System;
using UnityEngine;


namespace SolsaRel.Scenes
{
    [Serializable]
    public class SceneReference
    {
        [SerializeField]
        private string m_Guid;

        public string Guid
        {
            get { return m_Guid; }
            set { m_Guid = value; }
        }
    }
}
