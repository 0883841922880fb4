namespace quasaBex.SewingAssistant.Services
{
    /// <summary>
    /// Servicclass to Change the orientation of the device
    /// </summary>
    public interface IDeviceOrientationService
    {
        /// <summary>
        /// Locks to Device to Portrait
        /// </summary>
        void LockPortrait();

        /// <summary>
        /// Locks to Device to Landscape
        /// </summary>
        void LockLandscape();

        /// <summary>
        /// Unlocks the Deviced
        /// </summary>
        [System.Runtime.Versioning.SupportedOSPlatform("ios16.0")]
        void UnlockOrientation();

        /// <summary>
        /// Return to current Orientation of the Device
        /// </summary>
        Microsoft.Maui.Devices.DisplayOrientation CurrentOrientation { get; }

    }
}
