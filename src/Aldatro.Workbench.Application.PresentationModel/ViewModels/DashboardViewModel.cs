/*
 * Dashboard document that lists recent workspaces from the imported workspace services, wrapping
 * each entry in an inner view model whose open and remove commands call back into the dashboard.
 * Opening raises OpenRecentWorkspace for a listener to act on. Removing tells the services, then
 * re-announces the list so bindings read it again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Aldatro.Common;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.Framework.Model.Services;
using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    [Export]
    public class DashboardViewModel : DocumentViewModelBase<object>
    {
		#region Member Variables

		/// <summary>
		/// DocumentId returns this fixed value, so every instance reports the same document id.
		/// </summary>
		private static readonly string dashboardDocumentId = "dashboard";

		/// <summary>
		/// MEF sets this after construction, so it is null inside the constructor, and the recent
		/// list can only be read once composition has run.
		/// </summary>
		[Import]
		private IWorkspaceServices workspaceServices;

		#endregion


		#region Constructors

		public DashboardViewModel() : base(null, null, "Dashboard")
		{
			// Subscribed in the constructor, so the handler is in place before any close can reach
			// it.
			Closed += OnClosed;
		}

		#endregion


		#region Properties

		public override string DocumentId
		{
			get { return dashboardDocumentId; }
		}

		public override Uri SmallIconUri
		{
			get { return CreatePackUri("Assets/Images/dashboard.small.png"); }
		}

		public IEnumerable<RecentWorkspaceInfoViewModel> RecentWorkspaceInfoViewModels
		{
			get
			{
				// Each read asks the services again and builds new wrappers; each pair of lambdas
				// captures its own entry r, so a row's commands act on that row.
				return workspaceServices.GetRecentWorkspaceInfos()
				                        .Select(r => new RecentWorkspaceInfoViewModel(r,
				                                                                      () => OnOpenRecentWorkspace(r),
				                                                                      () => OnRemoveRecentWorkspace(r)))
				                        .ToArray();
			}
		}

		#endregion

		#region Events

		public event EventHandler<OpenRecentWorkspaceEventArgs> OpenRecentWorkspace;

		#endregion

		
		#region Event Handling

		private void OnClosed(object sender, System.EventArgs e)
		{
			// Dashboard cannot be closed by the user
			SetIsClosed(false);
		}

		private void OnOpenRecentWorkspace(RecentWorkspaceInfo recentWorkspaceInfo)
		{
			RaiseOpenRecentWorkspace(recentWorkspaceInfo);
		}

		private void OnRemoveRecentWorkspace(RecentWorkspaceInfo recentWorkspaceInfo)
		{
			workspaceServices.RemoveRecentWorkspace(recentWorkspaceInfo);
			// The view then re-reads RecentWorkspaceInfoViewModels, which rebuilds the list
			// without the removed entry.
			NotifyPropertyChanged("RecentWorkspaceInfoViewModels");
		}

		#endregion


		#region Event Invocation

		private void RaiseOpenRecentWorkspace(RecentWorkspaceInfo recentWorkspaceInfo)
		{
			OpenRecentWorkspace.Raise(this, new OpenRecentWorkspaceEventArgs(recentWorkspaceInfo));
		}

		#endregion

		#region Inner Classes

		/// <summary>
		/// Row view model for one recent workspace: Name and Path read through to the model, and
		/// the two commands run the callbacks the dashboard supplies.
		/// </summary>
		public class RecentWorkspaceInfoViewModel : ViewModelBase<RecentWorkspaceInfo>
		{
			#region Member Variables

			private readonly DelegateCommand openCommand;
			private readonly DelegateCommand removeCommand;

			#endregion


			#region Constructors

			public RecentWorkspaceInfoViewModel(RecentWorkspaceInfo model, Action onOpen, Action onRemove) : base(model)
			{
				openCommand = DelegateCommand.Create(onOpen);
				removeCommand = DelegateCommand.Create(onRemove);
			}

			#endregion


			#region Observable Properties

			public System.Windows.Input.ICommand OpenCommand { get { return openCommand; } }

			public System.Windows.Input.ICommand RemoveCommand { get { return removeCommand; } }

			public string Name { get { return Model.Name; } }

			public string Path { get { return Model.Path; } }

			public Uri RemoveIcon { get { return Common.PresentationModel.Assets.StandardIcons.RemoveUri; } }

			#endregion
		}

		#endregion
	}
}
