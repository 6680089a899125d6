/*
 * Chooses which of several trip builders is active in the scene and switches between them. On
 * Start it finds the vehicle and camera, keeps the first active builder and disables the rest. A
 * trip saved with SaveCurrentTrip, and after it a pending bonus level, may then replace that
 * choice, with the first list entry used if nothing is active. The static SavedTripItem and
 * BonusLevelCounter carry those requests to the next instance and are reset once read. Switching
 * trips moves the vehicle back to its recorded start position and resets the camera, while a small
 * state machine hides the trip button three seconds after it appears and decides which touches are
 * accepted.
 */
using UnityEngine;
using System.Collections.Generic;
using PelneTra;
using RoadTrip.Driving;
using Touch = PelneTra.Touch;

namespace RoadTrip.Terrain
{
    /// <summary>
    /// Controller to randomize between multiple trips
    /// </summary>
    public class MultiTripController : MonoBehaviour, ISingleTouchObserver
    {
        #region Classes
        /// <summary>
        /// Class representing a different trip
        /// </summary>
        [System.Serializable]
        public class MultiTripItem
        {
            public TripBuilder m_tripBuilder;
            /// <summary>
            /// StartTrip matches items by this text, so every item sharing it is activated
            /// together.
            /// </summary>
            public string m_description;
            public bool m_isBonusLevel;
        }
        #endregion

        #region Inspector Variables
        [SerializeField]
        protected List<MultiTripItem> m_tripBuilders;
        #endregion
        
        #region Run-time Variables
        private ControllerState m_state;
        #endregion
        
        #region Variables
        /// <summary>
        /// The list of trips
        /// </summary>
        protected List<MultiTripItem> TripBuilders
        {
            get
            {
                return m_tripBuilders;
            }
        }
        
        /// <summary>
        /// The <see cref="CameraController"/> for this instance.
        /// </summary>
        private CameraController CameraController
        {
            get; set;
        }
        
        /// <summary>
        /// State of this controller
        /// </summary>
        private ControllerState State
        {
            get
            {
                return m_state;
            }
            
            set
            {
                // StateStartTime moves only on a real change, so setting the same state again does
                // not restart the three-second timer.
                if (m_state != value)
                {
                    m_state = value;
                    this.StateStartTime = Time.time;
                }
            }
        }
        
        /// <summary>
        /// Time that last state started
        /// </summary>
        private float StateStartTime
        {
            get; set;
        }
        
        /// <summary>
        /// Rect for "Trip list" button
        /// </summary>
        private Rect ButtonRect
        {
            get; set;
        }
        
        /// <summary>
        /// Rect for volume controls
        /// </summary>
        private Rect MusicRect
        {
            get; set;
        }
        
        /// <summary>
        /// Rect for motor controls
        /// </summary>
        private Rect MotorRect
        {
            get; set;
        }
        
        /// <summary>
        /// Recorded in Start before any trip switch, so each new trip puts the vehicle back at the
        /// same place.
        /// </summary>
        private Vector2 VehicleStartPosition
        {
            get; set;
        }
        
        /// <summary>
        /// The current trip item.
        /// </summary>
        private MultiTripItem CurrentTripItem
        {
            get; set;
        }
        
        /// <summary>
        /// The show volume controls.
        /// </summary>
        public bool ShowVolumeControls
        {
            get;
            set;
        }
        
        /// <summary>
        /// The saved trip item.
        /// </summary>
        public static MultiTripItem SavedTripItem
        {
            // Static so it outlives this instance; the next instance's Start applies it and clears
            // it.
            get;
            protected set;
        }
        
        /// <summary>
        /// The bonus level counter.
        /// </summary>
        protected static int BonusLevelCounter
        {
            // Counts ActivateBonusLevel calls since the last Start; its value picks which bonus
            // trip runs.
            get;
            set;
        }
        #endregion
        
        #region MonoBehaviour
        private void OnEnable()
        {
            if (TouchDispatcher.Instance)
            {
                // Registration is skipped when no dispatcher instance exists, and the removal in
                // OnDisable uses the same check.
                TouchDispatcher.Instance.Add(this, 100, true);
            }
        }
        
        private void OnDisable()
        {
            if (TouchDispatcher.Instance)
            {
                TouchDispatcher.Instance.Remove(this);
            }
        }
        
        /// <summary>
        /// On start, initialize class
        /// </summary>
        private void Start()
        {
            // Find the controller so that we can automatically set the start position based on the generated trip
            VehicleController controller = FindObjectOfType<VehicleController>();
            
            if (!controller)
            {
                Debug.LogError("Couldn't find vehicle controller!");
            }
            VehicleStartPosition = controller.transform.position;
            
            this.CameraController = FindObjectOfType(typeof(CameraController)) as CameraController;
            
            if (!this.CameraController)
            {
                Debug.LogError("Couldn't find camera controller!");
            }
            
            // Find the current trip item
            MultiTripItem currentTripItem = null;
            
            // Only one builder stays active: the first active one becomes current, and any later
            // active builder has its generated trip deleted and is disabled.
            foreach (MultiTripItem tripItem in this.TripBuilders)
            {
                if (tripItem.m_tripBuilder.gameObject.activeSelf)
                {
                    if (currentTripItem == null)
                    {
                        currentTripItem = tripItem;
                    }
                    else
                    {
                        tripItem.m_tripBuilder.DeleteGeneratedTrip();
                        tripItem.m_tripBuilder.gameObject.SetActive(false);
                    }
                }
            }
            
            this.CurrentTripItem = currentTripItem;
            
            if (SavedTripItem != null)
            {
                // Starting the saved trip is skipped when it is already current, which avoids
                // rebuilding it; the saved value is cleared either way.
                if (SavedTripItem != this.CurrentTripItem)
                {
                    this.StartTrip(SavedTripItem);
                }
                
                SavedTripItem = null;
            }
            
            if (MultiTripController.BonusLevelCounter > 0)
            {
                var bonusLevels = new List<MultiTripItem>();
                
                foreach (MultiTripItem tripItem in this.TripBuilders)
                {
                    if (tripItem.m_isBonusLevel)
                    {
                        bonusLevels.Add(tripItem);
                    }
                }
                
                if (bonusLevels.Count > 0)
                {
                    // The counter wraps around the bonus items in list order: with a counter of 3
                    // and two bonus items, the second one is chosen.
                    var bonusLevel = bonusLevels[MultiTripController.BonusLevelCounter % bonusLevels.Count];
                    
                    if (bonusLevel != this.CurrentTripItem)
                    {
                        this.StartTrip(bonusLevel);
                    }
                }
                
                // Reset even when no bonus items exist, so the request is consumed once.
                MultiTripController.BonusLevelCounter = 0;
            }
            
            // Falls back to the first list entry when no builder was active; the list must then be
            // non-empty.
            if (this.CurrentTripItem == null)
            {
                this.StartTrip(this.TripBuilders[0]);
            }
            
            // m_state is Hidden at this point, from its default or from StartTrip, so this always
            // counts as a change and starts the button timer.
            this.State = MultiTripController.ControllerState.Button;
        }
        
        /// <summary>
        /// Once per frame, hide the button once it has been shown long enough
        /// </summary>
        private void Update()
        {
            // Hide widget after 3s if inactive
            if (this.State == ControllerState.Button)
            {
                // With a state start at 10.0 s, the button hides on the first frame after 13.0 s.
                if (this.StateStartTime + 3.0f < Time.time)
                {
                    this.State = ControllerState.Hidden;
                }
            }
        }
        #endregion
        
        #region ISingleTouchObserver
        public bool OnTouchBegan(Touch touch)
        {
            // The y coordinate is flipped against the screen height so it counts down from the
            // top; a touch at y = 100 on a 1080-pixel screen becomes 980.
            Vector2 pos = new Vector2(touch.Position.x, Screen.height - touch.Position.y);
            
            if (this.ShowVolumeControls)
            {
                if (this.MusicRect.Contains(pos))
                {
                    return true;
                }
            }
            
            // Volume-control touches are accepted first when shown; otherwise only button touches
            // count while Hidden or Button, and every touch counts during Window or BuildingTrip.
            if ((this.State == ControllerState.Hidden) || (this.State == ControllerState.Button))
            {
                return this.ButtonRect.Contains(pos);
            }
            else if ((this.State == ControllerState.Window) ||
                     (this.State == ControllerState.BuildingTrip))
            {
                return true;
            }
            
            return false;
        }
        
        public void OnTouchMoved(Touch touch)
        {
            
        }
        
        public void OnTouchEnded(Touch touch)
        {
            
        }
        
        public void OnTouchCancelled(Touch touch)
        {
            
        }
        #endregion
        
        /// <summary>
        /// Save the current trip.
        /// </summary>
        public void SaveCurrentTrip()
        {
            MultiTripController.SavedTripItem = this.CurrentTripItem;
        }
        
        /// <summary>
        /// Activate the bonus level.
        /// </summary>
        public static void ActivateBonusLevel()
        {
            // Static so it can be called before the next controller starts; repeated calls advance
            // which bonus trip is picked.
            MultiTripController.BonusLevelCounter++;
        }
        
        #region Utility Functions
        private void StartTrip(MultiTripItem tripItem)
        {
            // BuildingTrip holds only while this method runs, which ends in Hidden; the button
            // reappears only if a caller sets Button afterwards, as Start does.
            this.State = ControllerState.BuildingTrip;
            Debug.Log("New trip: " + tripItem.m_description);
            
            foreach (MultiTripItem item in this.TripBuilders)
            {
                // Compares descriptions rather than references, and every other builder has its
                // generated trip deleted before it is disabled.
                if (item.m_description == tripItem.m_description)
                {
                    item.m_tripBuilder.gameObject.SetActive(true);
                }
                else
                {
                    item.m_tripBuilder.DeleteGeneratedTrip();
                    item.m_tripBuilder.gameObject.SetActive(false);
                }
            }
            
            this.CurrentTripItem = tripItem;
            
            // Set the controller back to the original start position
            VehicleController controller = FindObjectOfType<VehicleController>();
            
            // The vehicle is looked up again rather than cached; a missing vehicle skips the move
            // but the camera is still reset.
            if (controller)
            {
                controller.SetPosition(this.VehicleStartPosition);
            }
            
            // Reset the camera
            this.CameraController.UpdatePosition(false);
            
            this.State = ControllerState.Hidden;
        }
        #endregion
        
        #region Enums
        /// <summary>
        /// State enumeration
        /// </summary>
        private enum ControllerState
        {
            Hidden,
            Button,
            Window,
            BuildingTrip
        }
        #endregion
    }
}
