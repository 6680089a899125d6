/*
 * Exposes a character type chosen in the Inspector through the read-only ICharacter CharacterType
 * property.
 */
using UnityEngine;

namespace RoadTrip
{
    public class CharacterTypeSelector : MonoBehaviour, ICharacter
    {
        #region Properties
        public CharacterType CharacterType
        {
            get { return m_characterType; }
        }
        #endregion

        #region Member Variables
        [SerializeField]
        protected CharacterType m_characterType;
        #endregion
    }
}
