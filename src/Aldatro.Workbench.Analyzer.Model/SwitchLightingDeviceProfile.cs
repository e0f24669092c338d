/*
 * Lighting profile for six grayscale LEDs arranged in three columns of two over a 350 by 280 touch
 * area. Activation sets each listed LED to 255 and deactivation sets it to 0, and the colour
 * argument is ignored.
 */
using System.Collections.Generic;
using System.Linq;

using Aldatro.Common.Model.Enums;
using Aldatro.Common.ZForce.Communication;

namespace Aldatro.Workbench.Analyzer.Model
{
    public class SwitchLightingDeviceProfile : LightingDeviceProfile
    {
        public SwitchLightingDeviceProfile(ZForceLightingDevice device)
            : base(device, 6, 350, 280)
        {
            // The first three entries are the y < 140 row from column 0 to 2 (4, 2, 0), followed
            // by the other row (5, 3, 1), which matches the mapping in GetVisableLedFromPosition.
            LastTouchState = new List<LedTouchState>
                                 {
                                     new LedTouchState(4), new LedTouchState(2), new LedTouchState(0), new LedTouchState(5),
                                     new LedTouchState(3), new LedTouchState(1)
                                 };

            CurrentTouchState = LastTouchState.Select(t => new LedTouchState(t.Id)).ToList();
        }

        public override void ActivateLeds(byte[] color, float globalIntensity, IEnumerable<int> leds)
        {
            this.LightingLedController.SetLedsGrayscale(255, globalIntensity, leds);
        }

        public override void DeactivateLeds(float globalIntensity, IEnumerable<int> leds)
        {
            this.LightingLedController.SetLedsGrayscale(0, globalIntensity, leds);
        }
        /// <summary>
        /// Gets the visable LED from a given x and y positioning.
        /// </summary>
        /// <param name="xPosition">The x position.</param>
        /// <param name="yPosition">The y position.</param>
        /// <result>
        /// The visable LED.
        /// </result>
        public override int GetVisableLedFromPosition(int xPosition, int yPosition)
        {
            // Uses integer division, so the column width is 350 / 3 = 116 and y splits at 140. For
            // example, (50, 10) is column 0, giving (2 - 0) * 2 + 0 = 4; (200, 50) is column 1,
            // giving LED 2; and (300, 200) is column 2 with y >= 140, giving LED 1.
            return (2 - (xPosition / (this.TouchActiveAreaSizeX / 3))) * 2 + (yPosition < (this.TouchActiveAreaSizeY / 2) ? 0 : 1);
        }
    }
}
