/*
 * Runs object-tracker sampling from a control panel. It shows the chosen virtual source channel,
 * lets the user pick one through a dialog, and starts sampling on command. The run command is
 * re-evaluated whenever the source channel changes, sampling completes, or a run starts.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Aldatro.Common.Model;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.GadgetModel;
using Aldatro.Workbench.Framework.PresentationModel.GadgetModel.ViewModels.Dialogs;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;
using Aldatro.Workbench.Diagnostics.Model.ProjectItems;

namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
	[Export]
	public class ObjectTrackerControlPanelSectionViewModel : DiagnosticsControlPanelDeviceSectionViewModel<ObjectTrackerProjectItem>
	{
		protected ObjectTrackerControlPanelSectionViewModel()
			: base("Control Panel")
		{
			RunCommand = CreateCommand(OnRun, CanRun);
		}

		[PresentablePropertyAttribute("Channel", Usage = PresentableUsage.Text | PresentableUsage.Browsable, BrowseParameter = "channel")]
		public string VirtualChannelDescriptor
		{
			get
			{
				// Three states: resolved channel name, an id that no longer resolves, or nothing
				// chosen.
				var channel = Model.VirtualChannelComponent.GetVirtualSourceChannel();
				if (channel != null)
				{
					return channel.GetDisplayName();
				}
				else if (Model.VirtualChannelComponent.VirtualSourceChannelId != null)
				{
					return "Selected channel not available (" + Model.VirtualChannelComponent.VirtualSourceChannelId + ")";
				}
				else
				{
					return "(No channel selected)";
				}
			}
		}

		public ICommand RunCommand { get; }

		protected override void OnBrowse(object parameter)
		{
			// A non-string parameter fails this cast; null passes and falls through to the base
			// handler.
			string s = (string)parameter;
			if (s == "channel")
			{
				OnSelectVirtualChannel();
			}

			base.OnBrowse(parameter);
		}

		private async void OnSelectVirtualChannel()
		{
			using (var dialogViewModel = ViewModelFactory.CreateViewModel<SelectVirtualChannelDialogViewModel>())
			{
				dialogViewModel.VirtualDeviceId = Model.VirtualChannelComponent.VirtualSourceDeviceId;
				dialogViewModel.SelectedVirtualChannel = Model.VirtualChannelComponent.GetVirtualSourceChannel();

				// A cancelled dialog leaves the current channel untouched.
				if (!await DialogServices.ShowDialog(dialogViewModel))
				{
					return;
				}

				// A null selection passes a null id through to the model.
				Model.VirtualChannelComponent.SelectVirtualSourceChannel(dialogViewModel.SelectedVirtualChannel?.Id);
				NotifyPropertyChanged(nameof(VirtualChannelDescriptor));
			}
		}

		protected override void OnSubscribeToModel()
		{
			base.OnSubscribeToModel();

			Model.SourceChannelChanged += OnSourceChannelChanged;
			Model.DataSamplingComplete += OnSamplingComplete;
		}

		protected override void OnUnsubscribeFromModel()
		{
			Model.SourceChannelChanged -= OnSourceChannelChanged;
			Model.DataSamplingComplete -= OnSamplingComplete;

			base.OnUnsubscribeFromModel();
		}

		private void OnSamplingComplete(object sender, EventArgs e)
		{
			UpdateCommands();
		}

		private void OnSourceChannelChanged(object sender, EventArgs eventArgs)
		{
			UpdateCommands();
		}

		private void OnRun()
		{
			Model.StartSampling();
			UpdateCommands();
		}

		private bool CanRun()
		{
			// Runs only with a resolvable channel and no sampling already in progress.
			return Model.VirtualChannelComponent.GetVirtualSourceChannel() != null && !Model.IsSampling;
		}
	}
}
