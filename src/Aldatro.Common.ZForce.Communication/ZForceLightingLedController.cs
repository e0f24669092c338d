using System;
using System.Collections.Generic;
using System.Linq;
using Aldatro.DeviceInterface.Api.Device;

namespace Aldatro.Common.ZForce.Communication
{
    /// <summary>
    /// Sets LEDs of a lighting device: the bitmask has a bit per LED (LED 0 the lowest bit of the first byte) for the
    /// LEDs to set, the state the color bytes of every LED, one after another.
    /// </summary>
    public class ZForceLightingLedController
    {
        private readonly ILightingDevice lightingDevice;
        private readonly IDeviceCommErrorNotifier deviceCommErrorNotifier;

        internal ZForceLightingLedController(ILightingDevice lightingDevice, int totalLedCount, IDeviceCommErrorNotifier deviceCommErrorNotifier)
        {
            this.lightingDevice = lightingDevice;
            this.deviceCommErrorNotifier = deviceCommErrorNotifier;
            TotalLedCount = totalLedCount;
        }

        public int TotalLedCount { get; }

        public void SetLeds(byte[] color, float globalIntensity, IEnumerable<int> leds)
        {
            // One bit per LED, rounded up to whole bytes: 10 LEDs need (10 + 7) / 8 = 2 bytes.
            var bitmask = new byte[(TotalLedCount + 7) / 8];
            var state = new byte[TotalLedCount * color.Length];
            // Indices outside 0..TotalLedCount-1 are ignored, and a duplicate sets the same bit
            // and color again. LEDs that are not listed keep a clear bit and zero color bytes.
            foreach (var led in leds.Where(l => l >= 0 && l < TotalLedCount))
            {
                bitmask[led / 8] |= (byte)(1 << (led % 8));
                Array.Copy(color, 0, state, led * color.Length, color.Length);
            }

            // The returned task is not awaited, so SetLeds returns before the device has been set.
            // Failures are left to DeviceOperationHelper and the notifier passed to it.
            DeviceOperationHelper.HandledDeviceOperationAsync(
                () => lightingDevice.SetLightingAsync(bitmask, state, globalIntensity),
                deviceCommErrorNotifier,
                performSafeAsync: true);
        }

        public void SetLedsGrayscale(byte level, float globalIntensity, IEnumerable<int> leds)
        {
            // Three equal bytes, so the state holds 3 bytes per LED here.
            SetLeds(new[] { level, level, level }, globalIntensity, leds);
        }
    }
}
