using System;
using UnityEngine;

namespace RoadTrip.Driving.IceCreamTruck {

  /// <summary>
  /// A drop of a splashed scoop: it hops up as it is given, falls back, shrinks away over its lifetime
  /// and then expires.
  /// </summary>
  public class IceCreamDroplet : MonoBehaviour {

    /// <summary>
    /// How many frames the drop lasts.
    /// </summary>
    [SerializeField]
    int m_Lifetime = 30;

    /// <summary>
    /// How much the drop's speed falls each frame, in units a frame.
    /// </summary>
    [SerializeField]
    float m_Gravity = 0.004f;

    /// <summary>
    /// The drop's scale when it leaves the scoop.
    /// </summary>
    [SerializeField]
    float m_Size = 0.1f;

    public Action<IceCreamDroplet> ExpireAction { get; set; }

    public Color Color {
      get { return Renderer.material.color; }
      set { Renderer.material.color = value; }
    }

    Renderer m_Renderer;
    Renderer Renderer {
      get {
        m_Renderer = m_Renderer ?? GetComponent<Renderer>();
        return m_Renderer;
      }
    }

    Transform m_Transform;
    public Transform Transform {
      get {
        m_Transform = m_Transform ?? GetComponent<Transform>();
        return m_Transform;
      }
    }

    /// <summary>
    /// How far the drop moves each frame.
    /// </summary>
    public Vector3 Velocity { get; set; }

    int FrameCount { get; set; }

    void OnEnable() {
      FrameCount = 0;
      Velocity = Vector3.zero;
      Transform.localScale = m_Size * Vector3.one;
    }

    void Update() {
      FrameCount++;
      Velocity += m_Gravity * Vector3.down;
      Transform.position += Velocity;
      Transform.localScale = m_Size * Mathf.Clamp01(1.0f - (float) FrameCount / m_Lifetime) * Vector3.one;
      if (FrameCount >= m_Lifetime && ExpireAction != null) {
        ExpireAction(this);
      }
    }
  }
}
