/*
 * Presents one light guide validation test result for display: its serial number, its timestamp
 * formatted in the current culture, its axis results, a selection flag that is written back to the
 * model, and an icon chosen from the result's status. Setup must assign the model before any
 * property is read, because each property reads Model. DeleteCommand asks the model to delete
 * itself.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using Aldatro.Common.PresentationModel.Assets;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.Model;
using System.ComponentModel.Composition;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class LightGuideValidationTestResultViewModel : PresentableViewModelBase<LightGuideValidationTestResult>
	{
		public LightGuideValidationTestResultViewModel()
		{
			DeleteCommand = CreateCommand(OnDelete);
		}

		private void OnDelete()
		{
			Model.Delete();
		}

		public ICommand DeleteCommand { get; }

		public string SerialNumber => Model.SerialNumber;

		public string Timestamp => Model.Timestamp.ToString(CultureInfo.CurrentCulture);

		public AxisResult[] AxisResults => Model.AxisResults;

		public Uri DeleteIconUri { get { return StandardIcons.RemoveUri; } }


		public bool IsSelected
		{ 
			get { return Model.IsSelected; }
			set
			{ 
				// Writes through to the model, then raises the change so bindings refresh.
				Model.IsSelected = value;
				NotifyPropertyChanged(nameof(IsSelected));
			}
		}

		public Uri ResultIconUri
		{
			get
			{
				switch (Model.Status)
				{
					case LightGuideValidationTestResultStatus.Pass:
						return StandardIcons.PassedUri;
					case LightGuideValidationTestResultStatus.Fail:
						return StandardIcons.FailureUri;
					case LightGuideValidationTestResultStatus.Aborted:
						return StandardIcons.StopUri;
					default:
						// Any status other than Pass, Fail or Aborted throws when the icon is
						// requested.
						throw new ArgumentOutOfRangeException();
				}
			}
		}


		public void Setup(LightGuideValidationTestResult testResult)
		{
			Model = testResult;
		}
	}
}
