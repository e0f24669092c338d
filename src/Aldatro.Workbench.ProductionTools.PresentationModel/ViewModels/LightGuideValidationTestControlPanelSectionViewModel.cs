/*
 * Backs the control panel of a light guide validation test as a view model over its project item.
 * Each command is enabled or disabled from the model's status, its axes, the virtual source
 * channel and the typed serial number. Once the view model has subscribed, model events raise
 * property notifications and re-evaluate the commands. Choosing a channel opens two dialogs in
 * turn, device then channel, and hands the ids to the model only if neither dialog is cancelled.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.PresentationModel.GadgetModel.ViewModels.Dialogs;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.Model;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
	/// <summary>
	/// The light guide validation test's control panel: the channel the samples come from, the unit's serial number, start and abort, and the operator mode.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class LightGuideValidationTestControlPanelSectionViewModel : SectionViewModelBase<LightGuideValidationTestProjectItem>
	{
		private string serialNumber;

		public LightGuideValidationTestControlPanelSectionViewModel()
			: base(null, null, "Control Panel")
		{
			// The predicates check for a null Model, so with no model set, channel selection is
			// enabled (null differs from Running), while start and abort are disabled.
			SelectChannelCommand = CreateAsyncCommand(OnSelectChannel, CanSelectChannel);
			StartTestCommand = CreateCommand(OnStartTest, CanStartTest);
			AbortTestCommand = CreateCommand(OnAbortTest, CanAbortTest);
		}

		public ICommand SelectChannelCommand { get; }
		public ICommand StartTestCommand { get; }
		public ICommand AbortTestCommand { get; }

		public ProductionTestStatus Status => Model.Status;

		public string SerialNumber
		{
			get { return serialNumber; }
			set
			{
				serialNumber = value;
				NotifyPropertyChanged(nameof(SerialNumber));
				// Re-evaluating the commands enables Start as soon as a serial number is typed,
				// because CanStartTest requires a non-empty one.
				UpdateCommands();
			}
		}

		public bool OperatorModeEnabled
		{
			get { return Model.OperatorModeEnabled; }
			// The setter raises no notification itself; OnOperatorModeEnabledChanged raises it
			// when the model reports the change.
			set { Model.OperatorModeEnabled = value; }
		}

		public string VirtualChannelDescriptor
		{
			get
			{
				// There are three outcomes: the channel's display name when it resolves, the
				// stored id marked unavailable when it no longer resolves, or a placeholder when
				// no id is set.
				var channel = Model.VirtualChannelComponent.GetVirtualSourceChannel();
				if (channel != null)
				{
					return channel.GetDisplayName();
				}

				return Model.VirtualChannelComponent.VirtualSourceChannelId != null
					? $"Selected channel not available ({Model.VirtualChannelComponent.VirtualSourceChannelId})"
					: "(No channel selected)";
			}
		}

		protected override void OnSubscribeToModel()
		{
			base.OnSubscribeToModel();
			Model.StatusChanged += OnStatusChanged;
			Model.OperatorModeEnabledChanged += OnOperatorModeEnabledChanged;
			Model.AxisAdded += OnAxesChanged;
			Model.AxisRemoved += OnAxesChanged;
			Model.VirtualChannelComponent.VirtualSourceChannelChanged += OnVirtualSourceChannelChanged;
		}

		protected override void OnUnsubscribeFromModel()
		{
			// Detaches every handler that OnSubscribeToModel attached, and does so before calling
			// the base, the reverse of the subscribe order.
			Model.StatusChanged -= OnStatusChanged;
			Model.OperatorModeEnabledChanged -= OnOperatorModeEnabledChanged;
			Model.AxisAdded -= OnAxesChanged;
			Model.AxisRemoved -= OnAxesChanged;
			Model.VirtualChannelComponent.VirtualSourceChannelChanged -= OnVirtualSourceChannelChanged;
			base.OnUnsubscribeFromModel();
		}

		private async Task OnSelectChannel()
		{
			using (var deviceDialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualDeviceDialogViewModel>())
			{
				deviceDialogViewModel.SelectedVirtualDevice = Model.VirtualChannelComponent.GetVirtualSourceDevice();
				// The device dialog starts with the current source device selected and lists only
				// devices implementing IVirtualZForceDevice.
				deviceDialogViewModel.SelectableDeviceFilter = device => device is IVirtualZForceDevice;
				// Cancelling, or confirming without choosing a device, ends the flow before the
				// channel dialog opens.
				if (!await DialogServices.ShowDialog(deviceDialogViewModel) || deviceDialogViewModel.SelectedVirtualDevice == null)
				{
					return;
				}

				using (var channelDialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualChannelDialogViewModel>())
				{
					channelDialogViewModel.VirtualDeviceId = deviceDialogViewModel.SelectedVirtualDevice.Id;
					if (!await DialogServices.ShowDialog(channelDialogViewModel))
					{
						return;
					}

					// If the channel dialog is confirmed with no channel chosen, the device id is
					// still passed, together with a null channel id.
					Model.SetupVirtualSources(deviceDialogViewModel.SelectedVirtualDevice.Id, channelDialogViewModel.SelectedVirtualChannel?.Id);
				}
			}
		}

		private bool CanSelectChannel()
		{
			return Model?.Status != ProductionTestStatus.Running;
		}

		private void OnStartTest()
		{
			Model.StartTest(SerialNumber);
		}

		private bool CanStartTest()
		{
			return Model != null && Model.Status != ProductionTestStatus.Running && Model.Axes.Any() && !string.IsNullOrEmpty(SerialNumber);
		}

		private void OnAbortTest()
		{
			Model.AbortTest();
		}

		private bool CanAbortTest()
		{
			return Model?.Status == ProductionTestStatus.Running;
		}

		private void OnStatusChanged(object sender, EventArgs e)
		{
			// Unlike the other handlers, this one moves onto the UI thread before notifying and
			// refreshing the commands.
			InvokeOnUIThread(() =>
			{
				NotifyPropertyChanged(nameof(Status));
				UpdateCommands();
			});
		}

		private void OnOperatorModeEnabledChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(OperatorModeEnabled));
		}

		private void OnAxesChanged(object sender, EventArgs e)
		{
			UpdateCommands();
		}

		private void OnVirtualSourceChannelChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(VirtualChannelDescriptor));
			UpdateCommands();
		}
	}
}
