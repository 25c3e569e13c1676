/*
 * Reads and changes the Windows master volume through the Core Audio COM interfaces. Each public
 * method asks GetMasterVolumeObject for a fresh IAudioEndpointVolume on the default multimedia
 * playback endpoint, uses it once and releases it in a finally block, so no COM object is held
 * between calls. Volumes are exchanged on a 0–100 scale and converted to the 0.0–1.0 scalar that
 * Core Audio uses.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace taldevo.core.utils
{
    //---------------------------------------
    // C# wrapper to manupulate the Windows master volume.
    //---------------------------------------

    // C# class to handle Windows master volume
    public class SystemVolume
    {
        // Get the master volumn. Values will range from  0.0 - 100.00.
        public static float GetMasterVolume()
        {
            IAudioEndpointVolume masterVolumeObject = null;
            try
            {
                masterVolumeObject = GetMasterVolumeObject();

                App.Debug("GetMasterVolumeObject .......... PASS");

                // -1 is returned when no volume object is obtained, a value outside the 0–100
                // range of real results.
                if (masterVolumeObject == null)
                {
                    return -1;
                }

                masterVolumeObject.GetMasterVolumeLevelScalar(out float volumeLevel);

                // Example: a scalar of 0.35 is returned as 35.
                return volumeLevel * 100.0f;
            }
            finally
            {
                if (masterVolumeObject != null)
                    Marshal.ReleaseComObject(masterVolumeObject);
            }
        }

        // Set the master volume on a scale of 0 and 100.
        public static void SetMasterVolume(float newLevel)
        {
            IAudioEndpointVolume masterVolumeObject = null;
            try
            {
                masterVolumeObject = GetMasterVolumeObject();
                if (masterVolumeObject == null)
                {
                    return;
                }

                // Example: 50 becomes 0.5; Guid.Empty is passed as the event context of the change
                // notification.
                masterVolumeObject.SetMasterVolumeLevelScalar(newLevel / 100.0f, Guid.Empty);
            }
            finally
            {
                if (masterVolumeObject != null)
                {
                    Marshal.ReleaseComObject(masterVolumeObject);
                }
            }
        }

        // Set the mute state for master volume.
        public static void SetMasterVolumeMute(bool isMuted)
        {
            IAudioEndpointVolume masterVolumeObject = null;
            try
            {
                masterVolumeObject = GetMasterVolumeObject();
                if (masterVolumeObject == null)
                {
                    return;
                }

                // Mute is separate from the level, which stays unchanged.
                masterVolumeObject.SetMute(isMuted, Guid.Empty);
            }
            finally
            {
                if (masterVolumeObject != null)
                {
                    Marshal.ReleaseComObject(masterVolumeObject);
                }
            }
        }

        // Private static method to hook up the managed code with the COM API
        private static IAudioEndpointVolume GetMasterVolumeObject()
        {
            // The enumerator and device are released in the finally block whether or not
            // activation succeeds; the returned volume object is not, so the caller owns it and
            // must release it.
            IMMDeviceEnumerator deviceEnumerator = null;
            IMMDevice speakers = null;
            try
            {
                deviceEnumerator = (IMMDeviceEnumerator)(new MMDeviceEnumerator());
                App.Debug("deviceEnumerator = (IMMDeviceEnumerator)new MMDeviceEnumerator()          PASS");

                // eRender with eMultimedia selects the default playback device for media playback.
                deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia, out speakers);
                App.Debug("deviceEnumerator = deviceEnumerator.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia, out speakers)          PASS");

                Guid IID_IAudioEndpointVolume = typeof(IAudioEndpointVolume).GUID;
                // The interface GUID tells Activate which interface to create on the endpoint; the
                // resulting object is cast to IAudioEndpointVolume on return.
                speakers.Activate(ref IID_IAudioEndpointVolume, 0, IntPtr.Zero, out object o);
                App.Debug("speakers.Activate(ref iidIAudioEndpointVolume, 0, IntPtr.Zero, out var o); PASS");
                return (IAudioEndpointVolume)o;
            }
            finally
            {
                if (speakers != null)
                    Marshal.ReleaseComObject(speakers);
                App.Debug("if (speakers != null) Marshal.ReleaseComObject(speakers)                   PASS");

                if (deviceEnumerator != null)
                    Marshal.ReleaseComObject(deviceEnumerator);
                App.Debug("if (deviceEnumerator != null) Marshal.ReleaseComObject(deviceEnumerator);            PASS");

            }
        }
    }
}
