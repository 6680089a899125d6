using UnityEngine;

namespace RoadTrip.Driving.IceCreamTruck {

  /// <summary>
  /// The drops waiting to splash rest as the pool's children. The first child is the pattern: it stays,
  /// and copies of it are made when no other drop is left.
  /// </summary>
  public class IceCreamDropletPool : MonoBehaviour {

    Transform m_Transform;
    Transform Transform {
      get {
        m_Transform = m_Transform ?? GetComponent<Transform>();
        return m_Transform;
      }
    }

    public IceCreamDroplet Depool() {
      var pattern = Transform.GetChild(0).gameObject;
      var resting = Transform.GetChild(Transform.childCount - 1).gameObject;
      var droplet = (resting != pattern ? resting : Instantiate(pattern)).GetComponent<IceCreamDroplet>();
      droplet.Transform.parent = Transform.parent;
      return droplet;
    }

    public void Repool(IceCreamDroplet droplet) {
      droplet.Transform.parent = Transform;
    }
  }
}
