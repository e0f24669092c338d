/*
 * Presents one Signal: its name, index, actual value, validity flags, limits, reference value,
 * average ratio, and the ratio of actual to reference value. The limit and reference setters write
 * to the model and raise their own change. While the view model is subscribed, model events are
 * translated into property change notifications.
 */
using System;
using Aldatro.Common.PresentationModel.ViewModels;
using Aldatro.Workbench.ProductionTools.Model;

namespace Aldatro.Workbench.ProductionTools.PresentationModel.ViewModels
{
	public class SignalViewModel : ViewModelBase<Signal>
	{
		public SignalViewModel(Signal signal, bool canEditLimit)
			: base(signal)
		{
			CanEditLimit = canEditLimit;
		}

		protected override void OnSubscribeToModel()
		{
			base.OnSubscribeToModel();
			Model.ActualValueChanged += OnActualValueChanged;
			Model.LimitValueChanged += OnLimitValueChanged;
			Model.ReferenceValueChanged += OnReferenceValueChanged;
			Model.IsValidChanged += OnIsValidChanged;
			Model.AverageRatioChanged += OnAverageRatioChanged;
		}

		protected override void OnUnsubscribeFromModel()
		{
			// Mirrors the subscriptions above so that a detached model no longer drives this view
			// model.
			Model.ActualValueChanged -= OnActualValueChanged;
			Model.LimitValueChanged -= OnLimitValueChanged;
			Model.ReferenceValueChanged -= OnReferenceValueChanged;
			Model.IsValidChanged -= OnIsValidChanged;
			Model.AverageRatioChanged -= OnAverageRatioChanged;
			base.OnUnsubscribeFromModel();
		}

		public string Name => Model.Name;

		public int Index => Model.Index;

		public int ActualValue => Model.ActualValue;

		public bool IsValid => Model.IsValid;
		public bool LimitsOk => Model.LimitsOk;
		public bool AverageOk => Model.AverageOk;

		public int UpperLimit
		{
			get { return Model.UpperLimit; }
			set
			{
				Model.UpperLimit = value;
				NotifyPropertyChanged(nameof(UpperLimit));
			}
		}

		public int LowerLimit
		{
			get { return Model.LowerLimit; }
			set
			{
				Model.LowerLimit = value;
				NotifyPropertyChanged(nameof(LowerLimit));
			}
		}

		public int ReferenceValue
		{
			// A null reference value is shown as 0.
			get { return (int)(Model.ReferenceValue ?? 0); }
			set
			{
				Model.ReferenceValue = value;
				NotifyPropertyChanged(nameof(ReferenceValue));
			}
		}

		/// <summary>
		/// Zero when the reference is null or zero, which avoids dividing by zero; otherwise the
		/// actual value divided by the reference, for example 450 / 500 = 0.9.
		/// </summary>
		public double ReferenceActualValueRatio => (Model.ReferenceValue == 0 || Model.ReferenceValue == null) ? 0 : ((double)Model.ActualValue / (double)Model.ReferenceValue);

		public bool CanEditLimit { get; set; }

		public double AverageRatio => Model.AverageRatio;


		private void OnActualValueChanged(object sender, EventArgs e)
		{
		}

		private void OnLimitValueChanged(object sender, EventArgs e)
		{
			// The model reports a single limit event, so both limits are refreshed.
			NotifyPropertyChanged(nameof(UpperLimit));
			NotifyPropertyChanged(nameof(LowerLimit));
		}

		private void OnReferenceValueChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(ReferenceValue));
			// The ratio depends on the reference, so it is refreshed together with it.
			NotifyPropertyChanged(nameof(ReferenceActualValueRatio));
		}

		private void OnIsValidChanged(object sender, EventArgs e)
		{
			// ActualValue is re-announced here, together with the three validity flags.
			NotifyPropertyChanged(nameof(ActualValue));
			NotifyPropertyChanged(nameof(IsValid));
			NotifyPropertyChanged(nameof(AverageOk));
			NotifyPropertyChanged(nameof(LimitsOk));
		}

		private void OnAverageRatioChanged(object sender, EventArgs e)
		{
			NotifyPropertyChanged(nameof(AverageRatio));
		}
	}
}
