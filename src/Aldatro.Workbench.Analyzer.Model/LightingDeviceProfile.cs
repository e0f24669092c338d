using System.Collections.Generic;

using Aldatro.Common.ZForce.Communication;

namespace Aldatro.Workbench.Analyzer.Model
{
    /// <summary>
    /// Subclasses must assign LastTouchState and CurrentTouchState in their constructors, because
    /// this base leaves both null.
    /// </summary>
    public abstract class LightingDeviceProfile
    {
        private ZForceLightingDevice lightingDevice;

        public abstract void ActivateLeds(byte[] color, float globalIntensity, IEnumerable<int> leds);
        public abstract void DeactivateLeds(float globalIntensity, IEnumerable<int> leds);
        public abstract int GetVisableLedFromPosition(int xPosition, int yPosition);

        /// <summary>
        /// Subclasses divide by the touch area sizes, so they must be non-zero. The device must be
        /// non-null because the controller is created from it here.
        /// </summary>
        protected LightingDeviceProfile(
            ZForceLightingDevice device, int numOfLightingLeds, int touchActiveAreaSizeX, int touchActiveAreaSizeY)
        {
            this.lightingDevice = device;
            this.TouchActiveAreaSizeX = touchActiveAreaSizeX;
            this.TouchActiveAreaSizeY = touchActiveAreaSizeY;
            // numOfLightingLeds is handed to the controller when it is created. The area sizes are
            // assigned before this call.
            this.LightingLedController = this.lightingDevice.CreateLedController(numOfLightingLeds);
        }

        /// <summary>
        /// Gets or sets the selected LED touch state that is set by the user.
        /// </summary>
        /// <result>
        /// List&lt;LedTouchState&gt;.
        /// </result>
        public List<LedTouchState> LastTouchState { get; protected set; }

        /// <summary>
        /// Gets or sets the current LED touch state.
        /// </summary>
        /// <value>
        /// The current touch state.
        /// </value>
        public List<LedTouchState> CurrentTouchState { get; protected set; }

        /// <summary>
        /// Gets the size of the touch active area x.
        /// </summary>
        /// <value>
        /// The size of the touch active area x.
        /// </value>
        public int TouchActiveAreaSizeX { get; }

        /// <summary>
        /// Gets the size of the touch active area y.
        /// </summary>
        /// <value>
        /// The size of the touch active area y.
        /// </value>
        public int TouchActiveAreaSizeY { get; }

        /// <summary>
        /// Gets the lighting LED controller that will be used to controll the LEDs on the device.
        /// </summary>
        /// <value>
        /// The lighting LED controller.
        /// </value>
        public ZForceLightingLedController LightingLedController { get; }
    }
}
