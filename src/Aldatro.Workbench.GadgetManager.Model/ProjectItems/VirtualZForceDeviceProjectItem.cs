/*
 * Represents one virtual device inside a virtual gadget and binds it to a physical digitizer
 * chosen by device type and index. Reads and writes look the digitizer up again through the parent
 * gadget each time, so they return null or false while no match exists. The parent's connect,
 * disconnect and change events drive availability, digitizer event subscriptions and channel
 * items. The selected type, index, configuration and MCU id persist through the metadata contract,
 * while mode and stream state persist through the user-state contract. That user state is applied
 * when the item becomes ready, and RestoreLastKnownState can apply it again later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Aldatro.Common;
using Aldatro.Common.Logging;
using Aldatro.Common.Model;
using Aldatro.Common.Model.Enums;
using Aldatro.Common.ZForce.Communication;
using Aldatro.DeviceInterface.Message;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;

namespace Aldatro.Workbench.GadgetManager.Model.ProjectItems
{
    [Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class VirtualZForceDeviceProjectItem : ProjectItemBase<VirtualZForceGadgetProjectItem, VirtualZForceDeviceProjectItem.MetadataContractContent, VirtualZForceDeviceProjectItem.UserStateContractContent>,
        IVirtualZForceDevice, ILoggable
	{
		#region Constants

		public const string CurrentVersion = "1.0";
		public const string ProjectItemTypeId = "virtual-device-item";

		#endregion Constants

		#region Types

		/// <summary>
		/// Persisted project metadata: DeviceType and DeviceIndex restore the selection, and McuId
		/// is read back as PreviousMcuId.
		/// </summary>
		public class MetadataContractContent
		{
			#region Properties

            public int? DeviceIndex { get; set; }

		    public ZForceDeviceType? DeviceType { get; set; }

		    public string McuId { get; set; }

		    public DeviceConfiguration DeviceConfiguration { get; set; }

            public DeviceConfiguration OriginalDeviceConfiguration { get; set; }

		    public bool SendDeviceConfigurationOnConnect { get; set; }

		    #endregion Properties
		}

		/// <summary>
		/// Persisted user state; a null member means no value was saved, and nothing is applied for
		/// it on load.
		/// </summary>
		public class UserStateContractContent
		{
			#region Properties

			public bool? IsEnabled { get; set; }
            public DigitizerMode? DigitizerMode { get; set; }


		    #endregion Properties
		}

        #region Factories

        [Export(typeof(IProjectItemFactory))]
        public class Factory : ProjectItemFactoryBase<VirtualZForceDeviceProjectItem>
        {
            #region Construction

            /// <summary>
            /// Registers this item type under its type id and version so the project can create it
            /// by id.
            /// </summary>
            public Factory()
                : base(VirtualZForceDeviceProjectItem.ProjectItemTypeId, VirtualZForceDeviceProjectItem.CurrentVersion)
            {

            }

            #endregion Construction
        }

        #endregion Factories

        #endregion Types

        #region Members

        /// <summary>
        /// Only reaches the digitizer through ApplyFixedLedLevel, after its delay.
        /// </summary>
        private bool useFixedLedLevel;
        private byte fixedLedLevel;
        /// <summary>
        /// Last values that SetEnabled and SetMode applied successfully; RestoreLastKnownState
        /// prefers them over persisted user state.
        /// </summary>
        private bool? lastStateEnabled;
        private DigitizerMode? lastStateMode;

        /// <summary>
        /// Time of the last fixed LED write; ApplyFixedLedLevel skips a write that wakes less than
        /// 250 ms after it.
        /// </summary>
        private DateTime lastFixedLevelApplicationTime = DateTime.UtcNow;

        /// <summary>
        /// Digitizer whose events are currently hooked. It is kept so unsubscription reaches it
        /// even when the lookup would now return a different digitizer or none.
        /// </summary>
        private IZForceDigitizer subscribedDigitizer;

        #endregion Members

        #region Events

        public event EventHandler ZForceDeviceConnected;
        public event EventHandler ZForceDeviceDisconnected;
        public event EventHandler ZForceDeviceChanged;
        public event EventHandler IsDataStreamEnabledChanged;
        public event EventHandler ModeChanged;

        #endregion Events

		#region IDevice Properties

        public ZForceDeviceType? ZForceDeviceType { get; private set; }

        public int? ZForceDeviceIndex { get; private set; }

        public IVirtualZForceGadget Gadget
        {
            get { return ParentItem; }
        }

        IVirtualGadget IVirtualDevice.Gadget
        {
            get { return Gadget; }
        }

	    public string Description
	    {
	        get
	        {
	            if (ZForceDeviceType == null)
	            {
	                return null;
	            }

	            return ZForceDeviceType.ToString();
	        }
	    }

        public IEnumerable<IVirtualChannel> Outputs
        {
            // Returns an array snapshot of the child channels, so later child changes do not
            // affect an enumeration already under way.
            get{return Children.OfType<IVirtualChannel>().ToArray();}
        }

	    /// <summary>
	    /// Null while no type is selected; otherwise the ZForceDeviceType is converted through
	    /// DeviceTypeConverter.
	    /// </summary>
	    public DeviceType? Type
	    {
	        get
	        {
                if (ZForceDeviceType != null)
                {
                    return DeviceTypeConverter.ToNdiDeviceType((ZForceDeviceType)ZForceDeviceType);
                }

	            return null;
	        }
	    }

	    public bool IsAvailable{ get; private set; }

	    /// <summary>
	    /// Read live from the digitizer rather than stored, so it is null whenever the digitizer
	    /// cannot be found.
	    /// </summary>
	    public bool? IsEnabled
	    {
	        get
	        {
                return GetZForceDigitizer()?.IsDataStreamEnabled;
	        }
	    }

        public DigitizerMode? Mode
        {
            get
            {
                return GetZForceDigitizer()?.Mode;
            }
        }

        /// <summary>
        /// Taken from the persisted McuId on load, and from CurrentMcuId when the gadget
        /// disconnects.
        /// </summary>
        public string PreviousMcuId { get; private set; }

        public string CurrentMcuId { get; set; }

        public DeviceConfiguration DeviceConfiguration { get; set; }

        public DeviceConfiguration OriginalDeviceConfiguration { get; set; }

        public bool SendDeviceConfigurationOnConnect { get; set; }


        /// <summary>
        /// A change to the flag schedules a delayed LED write, which sends either the fixed level
        /// or null.
        /// </summary>
        public bool UseFixedLedLevel
	    {
            get { return useFixedLedLevel;}
            set
            {
                SetPropertyBackingField(ref useFixedLedLevel, value, OnUseFixedLedLevelChanged);
            }
	    }

        /// <summary>
        /// A new level is only pushed while UseFixedLedLevel is set.
        /// </summary>
        public byte FixedLedLevel
        {
            get
            {
                return fixedLedLevel;
            }
            set
            {
                SetPropertyBackingField(ref fixedLedLevel, value, OnFixedLedLevelChanged);
            }
        }

	    #endregion

		#region IRenamableModel Methods

		public void SetName(string name)
		{
			Name = name;
		}

		#endregion IRenamableModel Methods

		#region Methods

		/// <summary>
		/// Returns null, not an empty sequence, when no digitizer matches.
		/// </summary>
		public async Task<IEnumerable<DigitizerMode>> GetSupportedModesAsync()
		{
		    var digitizer = GetZForceDigitizer();

		    if (digitizer == null)
		    {
		        return null;
		    }

		    return await digitizer.GetSupportedModesAsync();
		}

		/// <summary>
		/// Moves event subscriptions to the digitizer matching the new type and index. Unless
		/// remapDevice is true, the child channel items are deleted and rebuilt from that
		/// digitizer's outputs before ZForceDeviceChanged is raised.
		/// </summary>
		public void SelectDevice(ZForceDeviceType? deviceType, int? deviceIndex, bool remapDevice = false)
		{
			ZForceDeviceType = deviceType;
			ZForceDeviceIndex = deviceIndex;
			SubscribeToDigitizerEvents();
			OnZForceDeviceChanged(remapDevice);
		}

	    /// <summary>
	    /// When no digitizer is found, returns false and records nothing; on success, the value is
	    /// kept for RestoreLastKnownState.
	    /// </summary>
	    public bool SetEnabled(bool isEnabled)
	    {
	        var digitizer = GetZForceDigitizer();

	        if (digitizer == null)
	        {
	            return false;
	        }

	        digitizer.IsDataStreamEnabled = isEnabled;
	        lastStateEnabled = isEnabled;

	        return true;
	    }

        /// <summary>
        /// Adds or removes flags on the current mode. For example, mode A|B with (B, false) leaves
        /// A. Unlike SetMode, it does not update lastStateMode.
        /// </summary>
        public bool SetModeEnabled(DigitizerMode mode, bool isEnabled)
        {
            var digitizer = GetZForceDigitizer();

            if (digitizer == null)
            {
                return false;
            }

            if (isEnabled)
            {
                digitizer.Mode |= mode;
            }
            else
            {
                digitizer.Mode &= ~mode;
            }

            return true;
        }

	    public bool SetMode(DigitizerMode mode)
	    {
	        var digitizer = GetZForceDigitizer();

	        if (digitizer == null)
	        {
	            return false;
	        }

	        digitizer.Mode = mode;
	        lastStateMode = mode;

	        return true;
	    }

        /// <summary>
        /// Takes the first digitizer on the parent's physical gadget whose type and index both
        /// equal the selection. Returns null if the gadget does not resolve or nothing matches.
        /// </summary>
        public IZForceDigitizer GetZForceDigitizer()
	    {
	        var gadget = ParentItem.GetZForceGadget();
			if(gadget == null)
			{
				return null;
			}

		    return gadget.Digitizers.FirstOrDefault(
				d => d.DeviceType == ZForceDeviceType && d.DeviceIndex == ZForceDeviceIndex);
	    }

        /// <summary>
        /// Same match as GetZForceDigitizer, but over the gadget's Devices instead of its
        /// Digitizers.
        /// </summary>
        public IZForceDevice GetZForceDevice()
        {
            var gadget = ParentItem.GetZForceGadget();
            if (gadget == null)
            {
                return null;
            }

            var device = gadget.Devices.FirstOrDefault(
                d => d.DeviceType == ZForceDeviceType && d.DeviceIndex == ZForceDeviceIndex);

            return device;
        }

	    /// <summary>
	    /// Values set in this session win. Persisted user state is used only when neither SetMode
	    /// nor SetEnabled has succeeded yet. If only one of them was set, only that one is
	    /// reapplied. Mode is applied before the stream state in both branches.
	    /// </summary>
	    public void RestoreLastKnownState()
	    {
	        if (lastStateMode == null &&
                lastStateEnabled == null)
	        {
	            if (contractMode != null)
	            {
	                SetMode((DigitizerMode) contractMode);
	            }
	            if (contractEnabled != null)
	            {
	                SetEnabled((bool)contractEnabled);
	            }
	            return;
	        }

            if (lastStateMode != null)
	        {
	            SetMode((DigitizerMode)lastStateMode);
	        }
	        if (lastStateEnabled != null)
	        {
	            SetEnabled((bool)lastStateEnabled);
	        }
	    }

	    #endregion Methods

		#region ProjectItem Methods

		/// <summary>
		/// Disables the stream first, while parent and digitizer are still reachable, then detaches
		/// from parent and digitizer events before the base dispose.
		/// </summary>
		protected override void DisposeManaged()
		{
			SetEnabled(false);

			ParentItem.ZForceGadgetConnected -= OnZForceGadgetConnected;
			ParentItem.ZForceGadgetDisconnected -= OnZForceGadgetDisconnected;
			ParentItem.ZForceGadgetChanged -= OnZForceGadgetChanged;

            UnsubscribeToDigitizerEvents();

			base.DisposeManaged();
		}

		/// <summary>
		/// Hooks parent and digitizer events before applying persisted state, so mode and stream
		/// changes made by that step reach this item's handlers and are re-raised.
		/// </summary>
		protected override void OnReady()
		{
			base.OnReady();

			ParentItem.ZForceGadgetConnected += OnZForceGadgetConnected;
			ParentItem.ZForceGadgetDisconnected += OnZForceGadgetDisconnected;
            ParentItem.ZForceGadgetChanged += OnZForceGadgetChanged;

		    SubscribeToDigitizerEvents();

			InitializeConnectedDevice();
		}

        private void SubscribeToDigitizerEvents()
        {
            // Dropping the old subscription first stops handlers from being attached twice when
            // this runs again, as it does on every gadget connect and reselection.
            UnsubscribeToDigitizerEvents();
            var digitizer = GetZForceDigitizer();
            if (digitizer != null)
            {
                digitizer.ModeChanged += OnModeChanged;
                digitizer.IsDataStreamEnabledChanged += OnIsDataStreamEnabledChanged;
                subscribedDigitizer = digitizer;
            }
        }

	    private void UnsubscribeToDigitizerEvents()
	    {
	        var digitizer = subscribedDigitizer;
	        if (digitizer != null)
	        {
	            digitizer.ModeChanged -= OnModeChanged;
	            digitizer.IsDataStreamEnabledChanged -= OnIsDataStreamEnabledChanged;
	        }
	        subscribedDigitizer = null;
	    }

	    /// <summary>
	    /// Re-raises digitizer events with this item as sender.
	    /// </summary>
	    private void OnIsDataStreamEnabledChanged(object sender, EventArgs eventArgs)
	    {
	        IsDataStreamEnabledChanged.Raise(this);
	    }

        private void OnModeChanged(object sender, EventArgs eventArgs)
        {
            ModeChanged.Raise(this);
        }

        /// <summary>
        /// CurrentMcuId is saved as McuId, which loads back as PreviousMcuId.
        /// </summary>
        protected override VirtualZForceDeviceProjectItem.MetadataContractContent GetTypedMetadataContractContent()
		{
            return new MetadataContractContent
			       {
					   DeviceType = ZForceDeviceType,
					   DeviceIndex = ZForceDeviceIndex,
                       McuId = CurrentMcuId,
			           DeviceConfiguration = DeviceConfiguration,
                       OriginalDeviceConfiguration = OriginalDeviceConfiguration,
                       SendDeviceConfigurationOnConnect = SendDeviceConfigurationOnConnect
			       };
		}

        protected override void InitializeFromTypedContractContent(VirtualZForceDeviceProjectItem.MetadataContractContent content)
		{
		    base.InitializeFromTypedContractContent(content);

            ZForceDeviceType = content.DeviceType;
            ZForceDeviceIndex = content.DeviceIndex;
		    DeviceConfiguration = content.DeviceConfiguration;
            OriginalDeviceConfiguration = content.OriginalDeviceConfiguration;
		    PreviousMcuId = content.McuId;
            SendDeviceConfigurationOnConnect = content.SendDeviceConfigurationOnConnect;
		}

        /// <summary>
        /// Captures the live mode and stream state; both are null if the digitizer is absent at
        /// save time.
        /// </summary>
        protected override VirtualZForceDeviceProjectItem.UserStateContractContent GetTypedUserStateContractContent()
		{
            return new UserStateContractContent()
            {
                DigitizerMode = Mode,
                IsEnabled = IsEnabled
            };
		}

        /// <summary>
        /// Persisted user state, held until InitializeConnectedDevice or RestoreLastKnownState
        /// applies it.
        /// </summary>
        DigitizerMode? contractMode;
        bool? contractEnabled;

        protected override void InitializeFromTypedUserStateContractContent(UserStateContractContent contract)
		{
            base.InitializeFromTypedUserStateContractContent(contract);
            contractMode = contract?.DigitizerMode;
            contractEnabled = contract?.IsEnabled;
		}

		/// <summary>
		/// Does nothing until both type and index are selected. IsAvailable is then set from the
		/// selection alone, and SetMode or SetEnabled return false if the digitizer cannot be
		/// found.
		/// </summary>
		private void InitializeConnectedDevice()
		{
			if(ZForceDeviceType == null ||
				ZForceDeviceIndex == null)
			{
				return;
			}

		    IsAvailable = true;

            if (contractMode != null)
		    {
		        SetMode((DigitizerMode)contractMode);
		    }

		    if (contractEnabled != null)
		    {
		        SetEnabled((bool)contractEnabled);
		    }
		}

		/// <summary>
		/// Creates one channel item per digitizer output, named after the output and indexed by
		/// enumeration order. For example, three outputs give channels 0, 1 and 2.
		/// </summary>
		private void CreateChannelItems()
		{
			var digitizer = GetZForceDigitizer();
            if(digitizer == null)
            {
                return;
            }
            
            var channelIndex = 0;
            foreach (var channel in digitizer.Outputs)
			{
                var channelItem = (VirtualZForceChannelProjectItem)CreateProjectItem(
						"virtual-channel-item", channel.Name);
			    channelItem.SelectChannel(channelIndex++);
			}
		}

		private void DeleteAllChannelItems()
		{
			foreach(var channelItem in Children.OfType<VirtualZForceChannelProjectItem>())
			{
				Project.RemoveItem(channelItem.Id);
			}
		}

		/// <summary>
		/// Ignored while no device is selected. Otherwise, digitizer events are rehooked from a
		/// fresh lookup before availability is reported.
		/// </summary>
		private void OnZForceGadgetConnected(object sender, EventArgs e)
		{
			if(ZForceDeviceType == null ||
				ZForceDeviceIndex == null)
			{
				return;
			}

			SubscribeToDigitizerEvents();

			IsAvailable = true;

			RaisePhysicalDeviceConnected();
		}

		/// <summary>
		/// PreviousMcuId keeps the last non-empty CurrentMcuId; a null or empty CurrentMcuId leaves
		/// the earlier value in place.
		/// </summary>
		private void OnZForceGadgetDisconnected(object sender, EventArgs e)
		{
			if(ZForceDeviceType == null ||
				ZForceDeviceIndex == null)
			{
				return;
			}

            UnsubscribeToDigitizerEvents();

            IsAvailable = false;
		    RaiseZForceDeviceDisconnected();

            if (!string.IsNullOrEmpty(CurrentMcuId))
            {
                PreviousMcuId = CurrentMcuId;
            }
		}

        /// <summary>
        /// Keeps the same type and index against the new gadget and passes remapDevice true, so
        /// existing channel items are kept and only subscriptions and the change event follow.
        /// </summary>
        private void OnZForceGadgetChanged(object sender, EventArgs e)
        {
            SelectDevice(ZForceDeviceType, ZForceDeviceIndex, true);
        }

	    private void OnUseFixedLedLevelChanged()
	    {
            ApplyFixedLedLevel();
        }

	    private void OnFixedLedLevelChanged()
	    {
	        if (!UseFixedLedLevel)
	        {
	            return;
	        }

            ApplyFixedLedLevel();
	    }

		private void RaisePhysicalDeviceConnected()
		{
			ZForceDeviceConnected.Raise(this);
		}

		private void RaiseZForceDeviceDisconnected()
		{
			ZForceDeviceDisconnected.Raise(this);
		}

	    private void RaiseZForceDeviceChanged()
	    {
	        ZForceDeviceChanged.Raise(this);
	    }

        /// <summary>
        /// The setter returns at once; the write runs on a thread-pool task after 250 ms and reads
        /// the properties at wake time. For example, calls at t=0 and t=100 wake at t=250 and
        /// t=350. The first writes the current values and stamps 250, and the second sees only 100
        /// ms elapsed and returns.
        /// </summary>
        private void ApplyFixedLedLevel()
	    {
            Task.Run(async () =>
            {
                await Task.Delay(250);

                if (DateTime.UtcNow - lastFixedLevelApplicationTime < TimeSpan.FromMilliseconds(250))
                {
                    return;
                }
                lastFixedLevelApplicationTime = DateTime.UtcNow;

                var digitizer = GetZForceDigitizer();
                if (digitizer == null)
                {
                    return;
                }
                // Null is written when the flag is off, so switching it off sends no level.
                digitizer.FixedLedLevel = UseFixedLedLevel ? FixedLedLevel : (byte?) null;
            });
        }

	    /// <summary>
	    /// A gadget remap passes true and keeps child channels; a direct selection rebuilds them.
	    /// </summary>
	    private void OnZForceDeviceChanged(bool remapDevice)
	    {
	        if (!remapDevice)
	        {
	            DeleteAllChannelItems();
	            CreateChannelItems();
	        }

	        RaiseZForceDeviceChanged();
	    }

	    #endregion ProjectItem Methods
	}
}
