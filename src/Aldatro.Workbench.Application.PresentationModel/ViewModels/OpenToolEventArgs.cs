/*
 * Event data naming a tool by id together with a recent item, both set only by the constructor.
 */
using System;
using Aldatro.Workbench.Framework.Model;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
	public class OpenToolEventArgs : System.EventArgs
	{
		#region Constructors

		public OpenToolEventArgs(string toolId, ToolRecentItem recentItem)
		{
			ToolId = toolId;
			RecentItem = recentItem;
		}

		#endregion


		#region Properties

		public string ToolId { get; private set; }

		public ToolRecentItem RecentItem { get; private set; }

		#endregion
	}
}
