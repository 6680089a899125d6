/*
 * Lends out IceCream children of this transform: Depool moves the first child to the pool's parent
 * while more than one remains, and otherwise clones it so one child always stays behind; Repool
 * reparents an item back here.
 */
using UnityEngine;

namespace RoadTrip.Driving.IceCreamTruck {

  public class IceCreamPool : MonoBehaviour {

    Transform m_Transform;
    public Transform Transform {
      get {
        m_Transform = m_Transform ?? GetComponent<Transform>();
        return m_Transform;
      }
    }

    public IceCream Depool() {
      var iceCream =  Transform.childCount > 1
        ? GetFirstIceCream()
        : CloneFirstIceCream();
      // This runs before reparenting, so FirstChild is still the template and a clone takes its
      // name instead of Unity's "(Clone)" name.
      iceCream.gameObject.name = FirstChild.gameObject.name;
      iceCream.Transform.parent = Transform.parent;
      return iceCream;
    }

    public void Repool(IceCream icecream) {
      icecream.Transform.parent = Transform;
    }

    IceCream CloneFirstIceCream() {
      return Instantiate(FirstChild.gameObject).GetComponent<IceCream>();
    }

    IceCream GetFirstIceCream() {
      return FirstChild.gameObject.GetComponent<IceCream>();
    }

    Transform FirstChild {
      get {
        return Transform.GetChild(0);
      }
    }
  }
}
