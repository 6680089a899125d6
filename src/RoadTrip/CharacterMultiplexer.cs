/*
 * Switches which child character is shown. It scans every ICharacter component beneath this
 * object, including inactive ones, turns on the GameObject of each one whose type matches the
 * request, turns the rest off and remembers the match. On enable it takes the type from the story
 * manager. Reading CharacterType re-checks that the children still agree with the stored type
 * before returning it.
 */
using System;
using UnityEngine;

namespace RoadTrip
{
    public class CharacterMultiplexer : MonoBehaviour
    {
        #region Properties
        public CharacterType CharacterType
        {
            get
            {
                // Reading the type can toggle child GameObjects, because a stale or missing active
                // character is re-resolved first.
                ActivateIfNeeded(m_characterType);
                return m_characterType;
            }
        }

        public ICharacter ActiveCharacter
        {
            get { return m_activeCharacter; }
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// NonSerialized keeps Unity from saving these, so each instance starts at the enum default
        /// with no active character until Activate runs.
        /// </summary>
        [NonSerialized]
        protected CharacterType m_characterType;
        [NonSerialized]
        protected ICharacter m_activeCharacter;
        #endregion

        #region MonoBehaviour Methods
        private void OnEnable()
        {
            if (Core.StoryManager.Instance)
            {
                Activate(Core.StoryManager.Instance.Character);
            }
        }
        #endregion

        #region Class Methods
        public void Activate(CharacterType type)
        {
            ICharacter foundIt = null;
            // Passing true includes inactive children, so a character switched off by an earlier
            // call can be switched back on.
            Component[] components = GetComponentsInChildren(typeof(ICharacter), true);
            foreach (ICharacter character in components)
            {
                Component characterComponent = (Component)character;
                // If several children share the type, all are activated and the last one visited
                // becomes the active character.
                if (character.CharacterType == type)
                {
                    characterComponent.gameObject.SetActive(true);
                    foundIt = character;
                }
                else
                {
                    characterComponent.gameObject.SetActive(false);
                }
            }

            // The type is stored even when no child matched, which leaves the active character
            // null.
            m_characterType = type;
            m_activeCharacter = foundIt;
        }

        public void ActivateIfNeeded(CharacterType type)
        {
            if (ActivateIsNeeded(type))
            {
                Activate(type);
            }
        }

        public bool ActivateIsNeeded(CharacterType type)
        {
            if (m_characterType != type)
            {
                return true;
            }
            if (m_activeCharacter != null && m_activeCharacter.CharacterType != type)
            {
                return true;
            }
            if (m_activeCharacter != null && type == CharacterType.Unknown)
            {
                return true;
            }
            // A known type with no matching child keeps returning true, so each check rescans the
            // children.
            if (m_activeCharacter == null && type != CharacterType.Unknown)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Find a character of the given type.
        /// </summary>
        public ICharacter Find(CharacterType type)
        {
            // Returns the first match in GetComponentsInChildren order, inactive children
            // included, without changing activation. Returns null when none match.
            Component[] components = GetComponentsInChildren(typeof(ICharacter), true);
            foreach (ICharacter character in components)
            {
                if (character.CharacterType == type)
                {
                    return character;
                }
            }
            return null;
        }
        #endregion
    }
}
