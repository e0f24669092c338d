/*
 * Declares the diagnostics project type and exports it through MEF, along with a factory that
 * registers it under project id "dg" and version "1.0". Both nested contract content classes are
 * empty, so this project persists no metadata or user state of its own.
 */
using System.ComponentModel.Composition;
using Aldatro.Workbench.Framework.Model;
using Aldatro.Workbench.Framework.Model.Services;

namespace Aldatro.Workbench.Diagnostics.Model
{
	/// <summary>
	/// NonShared creation policy makes MEF build a new project instance for every import rather
	/// than sharing one.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class DiagnosticsProject : ProjectBase<
		DiagnosticsProject.ContractContent,
		DiagnosticsProject.UserStateContractContent>
	{
		public const string ProjectId = "dg";
		public const string CurrentVersion = "1.0";

		public DiagnosticsProject ()
		{	
		}

		//------------------------------------------------------------------------
		#region Nested classes
		//------------------------------------------------------------------------

		public class ContractContent
		{
		}

		public class UserStateContractContent
		{
		}

		//------------------------------------------------------------------------
		#region Factory class
		[Export(typeof(IProjectFactory))]
		public class Factory : ProjectFactoryBase<DiagnosticsProject>
		{
			/// <summary>
			/// Hands the ProjectId and CurrentVersion constants to the base factory, so changing
			/// either constant changes what this factory reports.
			/// </summary>
			public Factory ()
				: base(
					ProjectId,
					DiagnosticsProject.CurrentVersion
				      )
			{
				// For DiagnosticsProject, there should be no need to create a project on the server (no remote component)
			}
		}
		#endregion
		//------------------------------------------------------------------------
		#endregion
	}
}
