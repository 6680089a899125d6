/*
 * Builds dashed-line meshes along the parent TileCurve. GenerateMeshes samples the curve at
 * Resolution points per unit of its Distance and offsets each sample to both sides by half of Size
 * to form a thin strip. It emits a quad between two samples only when both fall in the first half
 * of a dash period, which GetSpacing first stretches so that GetLength's measured length holds a
 * whole number of periods. Vertices are split across several meshes so none exceeds maxVerts.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RoadTrip.Terrain
{
    /// <summary>
    /// Line generator for TileCurve.
    /// </summary>
    public class Line : MonoBehaviour, IGeneratedMesh
    {
        [SerializeField]
        protected float m_Resolution;
        
        public float Resolution
        {
            get
            {
                return m_Resolution;
            }
            
            set
            {
                m_Resolution = value;
            }
        }
        
        public float Size
        {
            // Strip width in curve units, 0.03125; each side is offset by half of this.
            get { return 0.0625f * 0.5f; }
        }
        
        public float Spacing
        {
            get { return 0.5f; }
        }
        
        private void Reset()
        {
            Resolution = 20.0f;
        }
        
        public Mesh[] RegenerateMeshes(int maxVerts)
        {
            return TileCurve.RegenerateMeshes(this, maxVerts);
        }
        
        #region IGeneratedMesh
        public MonoBehaviour Mono
        {
            get
            {
                return this;
            }
        }
        
        public Mesh[] GenerateMeshes(int maxVerts)
        {
            TileCurve curve = this.GetComponentInParent<TileCurve>();
            
            if (curve != null)
            {
                maxVerts = Mathf.Max(maxVerts, 4);
                
                List<Vector3> verts = new List<Vector3>();
                List<int> indeces = new List<int>();
                List<Mesh> meshes = new List<Mesh>();
                
                float length = 0.0f;
                
                // Length and Spacing are affected by TileCurve Details
                float curveLength = this.GetLength(this.Resolution);
                float spacing = this.GetSpacing(curveLength, this.Spacing);
                
                Vector2 prevPos = curve.PointAt(0.0f);
                // Despite their names, these flags mean the previous and current samples lie in
                // the drawn half of a dash; a quad is added only when both are true.
                bool removeLastVert = true;
                bool removeThisVert = true;
                
                // For example, a Distance of 3 at Resolution 20 gives 60 samples, at t = i / 59.
                int count = Mathf.CeilToInt(curve.Distance * this.Resolution);
                int startIndex = 0;
                for (int i = 0; i < count; i++)
                {
                    float t = (float)i / (float)(count - 1);
                    
                    Vector2 pos = curve.PointAt(t);
                    Vector2 dir;
                    
                    // End samples use a vertical offset instead of the curve normal, so the strip
                    // ends are cut straight up and down.
                    if ((i == 0) || (i == (count - 1)))
                    {
                        dir = Vector2.up * this.Size * 0.5f;
                    }
                    else
                    {
                        dir = curve.NormalAt(t) * this.Size * 0.5f;
                    }
                    
                    length += (pos - prevPos).magnitude;
                    
                    verts.Add(pos + dir);
                    verts.Add(pos - dir);
                    
                    if (verts.Count < 4)
                    {
                        removeLastVert = false;
                    }
                    
                    // Dash test on the accumulated length: with spacing 0.575, a length of 1.2
                    // gives 1.2 % 0.575 = 0.05, below 0.2875, so the sample is in a drawn half.
                    if ((length % spacing) < (spacing * 0.5f))
                    {
                        removeThisVert = true;
                    }
                    else
                    {
                        removeThisVert = false;
                    }
                    
                    if (removeLastVert && removeThisVert)
                    {
                        // Pairs are stored as (pos + dir, pos - dir), so the last four indices are
                        // previous plus-side, previous minus-side, current plus-side and current
                        // minus-side; the two triangles cover that quad.
                        int current_r = verts.Count - 1;
                        int prev_r = current_r - 3;
                        int prev_t = current_r - 1;
                        int current_t = current_r;
                        int current_l = current_r - 2;
                        
                        indeces.Add(prev_r);
                        indeces.Add(prev_t);
                        indeces.Add(current_t);
                        
                        indeces.Add(current_t);
                        indeces.Add(current_l);
                        indeces.Add(prev_r);
                    }
                    
                    prevPos = pos;
                    removeLastVert = removeThisVert;
                    
                    // Not enough room for two more vertices, so end
                    if (verts.Count >= (maxVerts - 2))
                    {
                        // Piece names carry the object name and the first and last sample indices,
                        // zero-padded; a component named Line covering samples 0 to 41 gives
                        // Line-0000-0041.
                        string name = string.Format("{0}-{1:D4}-{2:D4}", this.name, startIndex, i);
                        meshes.Add(TileCurve.MakeMesh(verts, indeces, name));
                        
                        verts.Clear();
                        indeces.Clear();
                        
                        // The next piece starts at the sample that ended this one, because its
                        // pair is copied over to join the strip without a gap.
                        startIndex = i;
                        
                        // Start after the last two vertices. We need these for the strip to continue
                        verts.Add(pos + dir);
                        verts.Add(pos - dir);
                    }
                }
                
                // If we have any leftover strips that haven't been turned into a mesh, do that now
                if (indeces.Count > 0)
                {
                    string name = string.Format("{0}-{1:D4}-{2:D4}", this.name, startIndex, count - 1);
                    meshes.Add(TileCurve.MakeMesh(verts, indeces, name));
                }
                
                return meshes.ToArray();
            }
            
            return null;
        }
        
        public bool MakeReadableMeshes
        {
            get { return false; }
        }
        #endregion
        
        private float GetLength(float resolution)
        {
            TileCurve curve = this.GetComponentInParent<TileCurve>();
            
            if (curve != null)
            {
                // Samples exactly the points GenerateMeshes uses, so this length equals the one
                // accumulated there by the last sample, and the adjusted dash period divides it
                // evenly.
                int count = Mathf.CeilToInt(curve.Distance * resolution);
                Vector2 prevPos = curve.PointAt(0.0f);
                float length = 0.0f;
                
                for (int i = 0; i < count; i++)
                {
                    float t = (float)i / (float)(count - 1);
                    Vector2 pos = curve.PointAt(t);
                    
                    length += (pos - prevPos).magnitude;
                    prevPos = pos;
                }
                
                return length;
            }
            
            return 0.0f;
        }
        
        private float GetSpacing(float length, float target)
        {
            float count = length / target;
            float floor = Mathf.Floor(count);
            
            // Shrinks the period count to a whole number and spreads the length over it: length
            // 2.3 with target 0.5 gives 4.6, floored to 4, so spacing becomes 4.6 / 4 * 0.5 =
            // 0.575, which is 2.3 / 4.
            return count / floor * target;
        }
    }
}
