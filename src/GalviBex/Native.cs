namespace GalviBex
{
    /// <summary>
    /// The bridge to the device the app runs on. Off a device it reports the system that hosts it.
    /// </summary>
    public class Native
    {
        #region Properties
        /// <summary>
        /// The major version of the device's operating system.
        /// </summary>
        public string OperatingSystemVersion { get; set; }
        #endregion

        #region Class Methods
        public Native()
        {
            OperatingSystemVersion = System.Environment.OSVersion.Version.Major.ToString();
        }
        #endregion
    }
}
