using System;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace RoadTrip.Terrain
{
    public class Tile : MonoBehaviour
    {
        [SerializeField]
        protected TileCurve m_primaryCurve;
        [SerializeField]
        protected TileCurve m_secondaryCurve;

        [SerializeField]
        protected TileGeneratedMeshes m_meshesAsset;

        public TileCurve PrimaryCurve {
            get {
                if (!m_primaryCurve) {
                    foreach (Transform child in transform) {
                        if (child.gameObject.name.ToLower() == "foreground") {
                            m_primaryCurve = child.GetComponent<TileCurve>();
                            break;
                        }
                    }

                    if (!m_primaryCurve) {
                        m_primaryCurve = GetComponentInChildren<TileCurve>();
                        if (!m_primaryCurve) {
                            Debug.LogWarning(string.Format("Failed to find a TileCurve for Tile {0}",gameObject.name), this);
                        }
                    }
                }

                return m_primaryCurve;
            }
            set { m_primaryCurve = value; }
        }

        public TileCurve SecondaryCurve {
            get {
                if (!m_secondaryCurve) {
                    foreach (Transform child in transform) {
                        if (child.gameObject.name.ToLower() == "background") {
                            m_secondaryCurve = child.GetComponent<TileCurve>();
                            break;
                        }
                    }

                    if (!m_secondaryCurve) {
                        m_secondaryCurve = PrimaryCurve;
                        if (!m_secondaryCurve) {
                            Debug.LogWarning(string.Format("Failed to find a Secondary TileCurve for Tile {0}", gameObject.name), this);
                        }
                    }
                }

                return m_secondaryCurve;
            }
            set { m_secondaryCurve = value; }
        }

        public TileGeneratedMeshes MeshesAsset
        {
            get { return m_meshesAsset; }
            set { m_meshesAsset = value; }
        }

        public Vector2 PointAt(float t) {
            TileCurve curve = PrimaryCurve;
            if (curve) {
                return curve.PointAt(t);
            }
            Debug.LogWarning(string.Format("Tile {0} can't find Primary Curve", gameObject.name), this);
            return new Vector2(t, 0);
        }

        [ContextMenu("Guess Primary Curve")]
        void GuessPrimaryCurve() {
            TileCurve oldCurve = m_primaryCurve;
            PrimaryCurve = null;
            TileCurve newCurve = PrimaryCurve;
            if (oldCurve != newCurve) {
                Debug.Log("Found new curve", newCurve);
            }
        }

        [ContextMenu("Guess Secondary Curve")]
        void GuessSecondaryCurve() {
            TileCurve oldCurve = m_secondaryCurve;
            SecondaryCurve = null;
            TileCurve newCurve = SecondaryCurve;
            if (oldCurve != newCurve) {
                Debug.Log("Found new curve", newCurve);
            }
        }
    }
}
