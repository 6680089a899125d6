using System;
using UnityEngine;

namespace RoadTrip.Driving.IceCreamTruck {

  /// <summary>
  /// A scoop of ice cream thrown off the truck. It flies as its body carries it, and when it hits
  /// something it tells the one who threw it, who splashes it in its flavours' colours.
  /// </summary>
  public class IceCream : MonoBehaviour {

    /// <summary>
    /// The colours of the scoop's three flavours.
    /// </summary>
    [SerializeField]
    Color[] m_Colors = { Color.white, Color.white, Color.white };

    public Color[] Colors {
      get { return m_Colors; }
    }

    public Action<IceCream> CollideAction { get; set; }

    Rigidbody2D m_Body;
    public Rigidbody2D Body {
      get {
        m_Body = m_Body ?? GetComponent<Rigidbody2D>();
        return m_Body;
      }
    }

    Transform m_Transform;
    public Transform Transform {
      get {
        m_Transform = m_Transform ?? GetComponent<Transform>();
        return m_Transform;
      }
    }

    void OnCollisionEnter2D(Collision2D collision) {
      if (CollideAction != null) {
        CollideAction(this);
      }
    }
  }
}
