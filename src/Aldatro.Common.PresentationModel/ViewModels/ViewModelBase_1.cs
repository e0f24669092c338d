using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Reflection;

using Aldatro.Common.PresentationModel.Validation;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
	/// <summary>
	/// Provides a standard implementation of the <see cref="IViewModel"/> interface. Inherit from this base class when implementing concretive view models.
	/// </summary>
	public abstract class ViewModelBase<TModel> : ViewModelBase
	{
        private readonly HashSet<string> dynamicallyAccessedMemberNames = new HashSet<string>();
		private readonly List<Action<string>> propertyChangedRedirectionHandlers = new List<Action<string>>();

		private TModel model;

		protected ViewModelBase(TModel model)
		{
			this.model = model;
            HookModelChanges();
            if (this.model != null)
			    OnSubscribeToModel();
		}

		protected override void DisposeManaged()
		{
			OnUnsubscribeFromModel();
            UnhookModelChanges();

			if (ShouldDisposeModel)
				this.Model.As<IDisposable>(d => d.Dispose());

			base.DisposeManaged();
		}

		/// <summary>
		/// Gets the underlying model for this view model instance.
		/// </summary>
		public TModel Model
		{
			get { return model; }
			protected set
			{
                UnhookModelChanges();
                if (model != null)
					OnUnsubscribeFromModel();

				var oldModel = model;
				model = value;

                if (model != null)
                {
                    HookModelChanges();
					OnSubscribeToModel();
                }

				OnModelChanged(oldModel);
				NotifyChange();
			}
		}
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (base.TryGetMember(binder, out result))
                return true;

            var propertyInfo = typeof(TModel).GetProperty(binder.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (propertyInfo == null)
            {
                result = null;
                return false;
            }

            dynamicallyAccessedMemberNames.Add(binder.Name);
            result = propertyInfo.GetValue(Model);
            return true;
        }

		/// <summary>
		/// Redirects a property changed event of the model to the specified property on the view model.
		/// </summary>
		/// <param name="modelPropertyName">The name of a property in the model.</param>
		/// <param name="viewModelPropertyName">The name of a property in the view model.</param>
		/// <param name="onPropertyChanged">Additional action to perform when the property has changed.</param>
		protected void RedirectPropertyChanged(string modelPropertyName, string viewModelPropertyName, Action onPropertyChanged = null)
		{
			Action<string> handler = propertyName =>
			{
				if (!string.Equals(propertyName, modelPropertyName))
					return;

				NotifyPropertyChanged(viewModelPropertyName);

				if (onPropertyChanged != null)
					onPropertyChanged();
			};
			propertyChangedRedirectionHandlers.Add(handler);
		}

		protected virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (string.IsNullOrEmpty(e.PropertyName))
				NotifyChange();
			else if (GetType().GetProperty(e.PropertyName) != null || 
                dynamicallyAccessedMemberNames.Contains(e.PropertyName))
			{
				NotifyPropertyChanged(e.PropertyName);
			}

			foreach (var handler in propertyChangedRedirectionHandlers)
				handler(e.PropertyName);
		}

		/// <summary>
		/// Called after the model reference has been changed.
		/// </summary>
		/// <param name="oldModel">The old model reference.</param>
		protected virtual void OnModelChanged(TModel oldModel)
		{
		}

		protected virtual bool ShouldDisposeModel
		{
			get { return false; }
		} 

		protected virtual void OnSubscribeToModel()
		{
		}

		protected virtual void OnUnsubscribeFromModel()
		{
		}

        private void UnhookModelChanges()
        {
            if (model is INotifyPropertyChanged)
                ((INotifyPropertyChanged)model).PropertyChanged -= OnModelPropertyChanged;
        }

        private void HookModelChanges()
        {
            if (model is INotifyPropertyChanged)
                ((INotifyPropertyChanged)model).PropertyChanged += OnModelPropertyChanged;
        }
	}

	/// <summary>
	/// Marks a hook-up property with <c>NoChangeAttribute</c> to indicate that an actual change to should not trigger a change in the view model.
    /// Attach to a property with a private setter that actually modifies the underlying model.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class NoChangeAttribute : Attribute
	{
	} 
}
