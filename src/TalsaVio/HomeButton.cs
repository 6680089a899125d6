using UnityEngine;

namespace TalsaVio
{
    /// <summary>
    /// The button that takes the player from a scene back to the app's home.
    /// </summary>
    public class HomeButton : MonoBehaviour
    {
    }
}
