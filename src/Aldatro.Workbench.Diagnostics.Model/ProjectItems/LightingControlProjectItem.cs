/*
 * SetupLeds rebuilds the LED layout when the item becomes ready and again each time the selected
 * source device changes. It picks the first ZForce lighting device among the gadget's devices,
 * creates a controller sized to the layout and raises LedsChanged. A gadget that also has a
 * ZforceTc device gets 64 RGB positions in one row; any other gadget gets the switch layout.
 * SetLedColors passes colors to whatever controller is current at that moment. Only the device id
 * is saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Aldatro.Common;
using Aldatro.Common.Model.Enums;
using Aldatro.Common.ZForce.Communication;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.Diagnostics.Model.ProjectItems
{
    /// <summary>
    /// Sets the LEDs of the lighting device of the selected device's gadget: a rim (a gadget with a touch controller)
    /// has 64 RGB LEDs in a row, a switch 6 monochrome LEDs in two rows, as the Analyzer's lighting profiles have them.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LightingControlProjectItem : DiagnosticsProjectItemBase<IProjectItem,
        LightingControlProjectItem.MetadataContractContent, LightingControlProjectItem.UserStateContractContent>
    {
        public const string CurrentVersion = "1.0";
        public const string ProjectItemTypeId = "dg-lightingcontrol-item";

        /// <summary>
        /// LED index shown at each grid position: positions 0 to 2 form the first row and 3 to 5
        /// the second. For example, position 0 shows LED 4 and position 3 shows LED 5.
        /// </summary>
        private static readonly int[] SwitchLedOrder = { 4, 2, 0, 5, 3, 1 };

        /// <summary>
        /// Never null: it is empty whenever no lighting device is found.
        /// </summary>
        private LightingLed[] leds = new LightingLed[0];
        private ZForceLightingLedController ledController;

        public event EventHandler LedsChanged;

        public IEnumerable<LightingLed> Leds => leds;

        /// <summary>
        /// Left at its last value when no lighting device is found.
        /// </summary>
        public LightingLedMode LightingLedMode { get; private set; } = LightingLedMode.Rgb;

        public override void SelectVirtualSourceGadget(string gadgetId)
        {
        }

        public void SetLedColors(int[] indices, byte[] colorBytes, float globalIntensity)
        {
            // Does nothing while no controller exists; the arguments are passed through unchanged.
            ledController?.SetLeds(colorBytes, globalIntensity, indices);
        }

        protected override void OnReady()
        {
            base.OnReady();

            // Subscribes first, then builds the layout for the device that is already selected.
            VirtualChannelComponent.VirtualSourceDeviceChanged += OnVirtualSourceDeviceChanged;
            SetupLeds();
        }

        protected override void DisposeManaged()
        {
            VirtualChannelComponent.VirtualSourceDeviceChanged -= OnVirtualSourceDeviceChanged;

            base.DisposeManaged();
        }

        private void OnVirtualSourceDeviceChanged(object sender, EventArgs e)
        {
            SetupLeds();
        }

        private void SetupLeds()
        {
            var gadget = VirtualChannelComponent.GetVirtualSourceDevice()?.Gadget;
            // Devices that are not IVirtualZForceDevice map to null, and OfType drops them.
            var lightingDevice = gadget?.Devices
                .Select(d => (d as IVirtualZForceDevice)?.GetZForceDevice())
                .OfType<ZForceLightingDevice>()
                .FirstOrDefault();

            if (lightingDevice == null)
            {
                ledController = null;
                leds = new LightingLed[0];
            }
            else if (gadget.Devices.Any(d => d.Type == DeviceType.ZforceTc))
            {
                LightingLedMode = LightingLedMode.Rgb;
                ledController = lightingDevice.CreateLedController(64);
                leds = Enumerable.Range(0, 64).Select(i => new LightingLed(i, i, 0, LightingLedMode.Rgb)).ToArray();
            }
            else
            {
                LightingLedMode = LightingLedMode.Monochrome;
                ledController = lightingDevice.CreateLedController(SwitchLedOrder.Length);
                // Example: position 4 becomes LED 3 at x 1, y 1.
                leds = SwitchLedOrder.Select((led, position) => new LightingLed(led, position % 3, position / 3, LightingLedMode.Monochrome)).ToArray();
            }

            // Raised on every rebuild, including when the LEDs are cleared.
            LedsChanged.Raise(this);
        }

        protected override MetadataContractContent GetTypedMetadataContractContent()
        {
            return new MetadataContractContent
            {
                VirtualDeviceId = VirtualChannelComponent.VirtualSourceDeviceId
            };
        }

        protected override void InitializeFromTypedContractContent(MetadataContractContent content)
        {
            base.InitializeFromTypedContractContent(content);

            VirtualChannelComponent.SelectVirtualSourceDevice(content.VirtualDeviceId);
        }

        public class MetadataContractContent
        {
            public string VirtualDeviceId { get; set; }
        }

        public class UserStateContractContent
        {
        }

        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<LightingControlProjectItem>
        {
            public Factory()
                : base(LightingControlProjectItem.ProjectItemTypeId, LightingControlProjectItem.CurrentVersion)
            {
            }
        }
    }
}
