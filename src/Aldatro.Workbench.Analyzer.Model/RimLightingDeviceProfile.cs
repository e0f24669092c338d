/*
 * Lighting profile for a rim of 64 LEDs over a touch area 16200 wide and 400 high. LEDs are lit
 * with the given colour bytes and turned off with a new three-byte colour array. A touch position
 * maps to an LED by its x coordinate alone.
 */
using System.Collections.Generic;
using System.Linq;

using Aldatro.Common.ZForce.Communication;

namespace Aldatro.Workbench.Analyzer.Model
{
    public class RimLightingDeviceProfile : LightingDeviceProfile
    {
        public RimLightingDeviceProfile(ZForceLightingDevice device) 
            : base(device, 64, 16200, 400)
        {
            // LED ids run from 0 to 63 in order. CurrentTouchState copies the ids with fresh empty
            // touch lists, so the two states do not share lists.
            this.LastTouchState = new List<LedTouchState>(64);
            for (int i = 0; i < 64; i++)
            {
                this.LastTouchState.Add(new LedTouchState(i));
            }

            CurrentTouchState = LastTouchState.Select(t => new LedTouchState(t.Id)).ToList();
        }

        public override void ActivateLeds(byte[] color, float globalIntensity, IEnumerable<int> leds)
        {
            this.LightingLedController.SetLeds(color, globalIntensity, leds);
        }

        public override void DeactivateLeds(float globalIntensity, IEnumerable<int> leds)
        {
            this.LightingLedController.SetLeds(new byte[3], globalIntensity, leds);
        }

        /// <summary>
        /// x is mirrored and y is unused. If TotalLedCount is 64, x = 0 gives 64, x = 8100 gives
        /// 32, and x = 16200 gives 0.
        /// </summary>
        public override int GetVisableLedFromPosition(int xPosition, int yPosition)
        {
            return (int)(this.LightingLedController.TotalLedCount * ((double)(this.TouchActiveAreaSizeX - xPosition) / (double)this.TouchActiveAreaSizeX));
        }
    }
}
