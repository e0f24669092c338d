/*
 * Wraps one attributed property of a view model as a row that a view can display and edit. The row
 * reads and writes the property through supplied delegates, copies its display settings from the
 * descriptor, and creates the optional validator, options provider, enabler and visibility enabler
 * from types the descriptor names. The factory builds rows by reflection: it picks the generic
 * subclass from the property type, passes a null setter when there is no public setter, and
 * forwards the owner's PropertyChanged for that property name to the row. A row registers itself
 * as a child when its owner is hierarchical, and it tells the owner when its value changes.
 * Validation combines the descriptor's validator with a required-value check that depends on the
 * property's usage.
 */
namespace Aldatro.Common.PresentationModel.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Windows.Input;

    using Aldatro.Common.PresentationModel.Assets;
    using Aldatro.Common.PresentationModel.Validation;

    public class PresentablePropertyViewModel : ViewModelBase
    {
        /// <summary>
        /// Called on every read of Value, so the row always shows the live property value and
        /// caches nothing.
        /// </summary>
        private readonly Func<object> getValue;

        /// <summary>
        /// Null marks the row as read-only. Writes through Value are then dropped, and
        /// IsValidatable becomes false.
        /// </summary>
        private readonly Action<object> setValue;

        private readonly IPresentablePropertyValidator validator;

        private readonly IPresentableOptionsProvider optionsProvider;

        private readonly IPresentablePropertyEnabler enabler;

        private readonly IPresentablePropertyVisibilityEnabler visibilityEnabler;

        /// <summary>
        /// The descriptor's flag alone. IsValidatable also requires the row to be writable.
        /// </summary>
        private readonly bool isValidatable;

        /// <summary>
        /// Starts as true, so rows without an enabler stay enabled.
        /// </summary>
        private bool isEnabled = true;

        /// <summary>
        /// Starts as true, so rows without a visibility enabler stay visible.
        /// </summary>
        private bool isVisible = true;

        public PresentablePropertyViewModel(
            IViewModel viewModel,
            Type type,
            IPresentableDescriptor descriptor,
            Func<object> getValue,
            Action<object> setValue,
            Type declarationType)
        {
            this.ViewModel = viewModel;
            this.getValue = getValue;
            this.setValue = setValue;
            this.DeclarationType = declarationType;

            this.Caption = descriptor.Caption;
            this.Category = descriptor.Category;
            this.Index = descriptor.Index;
            this.Description = descriptor.Description;
            this.Unit = descriptor.Unit;
            this.IsRequried = descriptor.IsRequired;
            this.isValidatable = descriptor.IsValidatable;
            this.UnsatisfiedStatus = descriptor.UnsatisfiedStatus;
            this.Usage = descriptor.Usage;
            this.Type = type;
            this.Flags = descriptor.Flags;
            this.RadioGroup = descriptor.RadioGroup;
            this.MinValue = descriptor.MinValue;
            this.MaxValue = descriptor.MaxValue;
            this.Increment = descriptor.Increment;
            this.BrowseParameter = descriptor.BrowseParameter;
            this.BrowsingKey = descriptor.BrowsingKey;

            // When the descriptor gives no step, the default is 0.01 for double and float and a
            // boxed int 1 for every other type. For example, a decimal property without an
            // Increment gets the int value 1, not a decimal.
            if (this.Increment == null)
            {
                if (this.Type == typeof(double))
                {
                    this.Increment = 0.01;
                }
                else if (this.Type == typeof(float))
                {
                    this.Increment = 0.01f;
                }
                else
                {
                    this.Increment = 1;
                }
            }

            if (descriptor.Validator != null)
            {
                // Each row gets its own validator instance, created from the descriptor's type.
                this.validator = descriptor.Validator.CreateInstance<IPresentablePropertyValidator>();
            }

            if (descriptor.Options != null)
            {
                this.optionsProvider = descriptor.Options.CreateInstance<IPresentableOptionsProvider>();
                // The provider is given the owning view model, so its options can depend on other
                // properties. Its change event re-announces Options, which makes the view fetch
                // the list again.
                this.optionsProvider.ViewModel = viewModel;
                this.optionsProvider.OptionsChanged += (c, d) => this.NotifyPropertyChanged("Options");
            }

            if (descriptor.Enabler != null)
            {
                this.enabler = descriptor.Enabler.CreateInstance<IPresentablePropertyEnabler>();
                this.enabler.ViewModel = viewModel;
                // The row's IsEnabled mirrors the enabler through this event, and the private
                // setter raises the notification the view binds to.
                this.enabler.IsEnabledChanged += (c, d) => this.IsEnabled = this.enabler.IsEnabled;
            }

            if (descriptor.VisibilityEnabler != null)
            {
                this.visibilityEnabler = descriptor.VisibilityEnabler.CreateInstance<IPresentablePropertyVisibilityEnabler>();
                this.visibilityEnabler.ViewModel = viewModel;
                // The row's IsVisible mirrors the visibility enabler in the same way.
                this.visibilityEnabler.IsVisibleChanged += (c, d) => this.IsVisible = this.visibilityEnabler.IsVisible;
            }

            this.BrowseCommand = DelegateCommand.Create(this.OnBrowse);

            // The registration happens only when the owner implements IHierarchicalViewModel, and
            // only after every field is set, so the owner sees a fully built row.
            this.ViewModel.As<IHierarchicalViewModel>(v => v.AddChildViewModel(this));
        }

        public Type DeclarationType { get; private set; }

        public IViewModel ViewModel { get; private set; }

        public string Caption { get; private set; }

        public int Index { get; private set; }

        public string Description { get; private set; }

        public string Unit { get; set; }

        /// <summary>
        /// Copied from the descriptor's IsRequired. It decides whether ValidateRequiredSatisifed
        /// adds any items.
        /// </summary>
        public bool IsRequried { get; private set; }

        public ValidationStatus UnsatisfiedStatus { get; private set; }

        public PresentableUsage Usage { get; private set; }

        public string Category { get; private set; }

        public Type Type { get; private set; }

        public PresentableFlags Flags { get; private set; }

        public object MinValue { get; private set; }

        public object MaxValue { get; private set; }

        public object Increment { get; private set; }

        public string RadioGroup { get; private set; }

        public object BrowseParameter { get; private set; }

        public string BrowsingKey { get; private set; }

        public ICommand BrowseCommand { get; private set; }

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            private set
            {
                this.SetPropertyBackingField(ref this.isEnabled, value);
            }
        }

        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }

            private set
            {
                this.SetPropertyBackingField(ref this.isVisible, value);
            }
        }

        /// <summary>
        /// True exactly when no setter delegate exists. The factory passes null when the property
        /// has no public setter.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return this.setValue == null;
            }
        }

        public override bool IsValidatable
        {
            get
            {
                // A read-only row is never validated, whatever the descriptor says.
                return !this.IsReadOnly && this.isValidatable;
            }
        }

        public object Value
        {
            get
            {
                return this.getValue();
            }

            // A write to a read-only row returns silently instead of throwing.
            set
            {
                if (this.IsReadOnly)
                {
                    return;
                }

                this.setValue(value);
            }
        }

        public Uri DescriptionImageUri
        {
            get
            {
                // The help icon is shown only when the description has text other than whitespace.
                return string.IsNullOrWhiteSpace(this.Description) ? null : StandardIcons.QuestionUri;
            }
        }

        public IEnumerable<object> Options
        {
            get
            {
                // Null when there is no provider, which a view can tell apart from an empty option
                // list.
                return this.optionsProvider == null ? null : this.optionsProvider.GetOptions();
            }
        }

        /// <summary>
        /// Called by the factory's forwarding handler. Besides refreshing Value, it tells a
        /// hierarchical owner that a child changed.
        /// </summary>
        public void NotifyValueChanged()
        {
            this.NotifyPropertyChanged("Value");
            this.ViewModel.As<IHierarchicalViewModel>(v => v.NotifyChildViewModelChanged());
        }

        public override string ToString()
        {
            return string.Format("PresentbleProperty: {0} = {1}", this.Caption, this.Value);
        }

        /// <summary>
        /// Both checks append to the same list, the validator's items first, so one row can report
        /// several items.
        /// </summary>
        protected override void OnValidate(IList<ValidationItem> items)
        {
            if (this.validator != null)
            {
                this.validator.Validate(this, this.ViewModel, items);
            }

            this.ValidateRequiredSatisifed(items);
        }

        protected override void DisposeManaged()
        {
            this.optionsProvider.SafeDispose();
            base.DisposeManaged();
        }

        protected override bool IsPropertyCausingChange(string propertyName)
        {
            return true;
        }

        /// <summary>
        /// Applies only to required rows. For strings, the usage-specific checks stop at the first
        /// failure, then an empty string fails. Example: a required FilePath with the value
        /// "data.txt" is not empty and not an existing directory, but it is not rooted, so a "not
        /// rooted" item is added and the method returns.
        /// </summary>
        private void ValidateRequiredSatisifed(IList<ValidationItem> items)
        {
            if (!this.IsRequried)
            {
                return;
            }

            if (this.Type.Is<string>())
            {
                var valueAsString = this.Value as string;
                switch (this.Usage)
                {
                    case PresentableUsage.FilePath:
                        if (string.IsNullOrEmpty(valueAsString))
                        {
                            items.Add(ValidationItem.Create(this, "Value", this.UnsatisfiedStatus, "Value is empty"));
                            return;
                        }

                        // A path naming an existing directory cannot serve as a file path, so it
                        // fails before the rooted check.
                        if (Directory.Exists(valueAsString))
                        {
                            items.Add(ValidationItem.Create(this, "Value", this.UnsatisfiedStatus, "There is a directory with the specified path"));
                            return;
                        }

                        if (!Path.IsPathRooted(valueAsString))
                        {
                            items.Add(ValidationItem.Create(this, "Value", this.UnsatisfiedStatus, "The specified path is not rooted"));
                            return;
                        }

                        break;

                    case PresentableUsage.DirectoryPath:
                        if (string.IsNullOrEmpty(valueAsString))
                        {
                            items.Add(ValidationItem.Create(this, "Value", this.UnsatisfiedStatus, "Value is empty"));
                            return;
                        }

                        if (File.Exists(valueAsString))
                        {
                            items.Add(ValidationItem.Create(this, "Value", this.UnsatisfiedStatus, "There is a file within the specified path"));
                            return;
                        }

                        if (!Path.IsPathRooted(valueAsString))
                        {
                            items.Add(ValidationItem.Create(this, "Value", this.UnsatisfiedStatus, "The specified path is not rooted"));
                            return;
                        }

                        break;

                    case PresentableUsage.ExistingFilePath:
                        // A null value counts as a missing file, and the message quotes the empty
                        // value together with the caption.
                        if (valueAsString == null || !File.Exists(valueAsString))
                        {
                            items.Add(ValidationItem.Create(this, "Value", this.UnsatisfiedStatus, string.Format("The file \"{0}\" for \"{1}\" does not exist", valueAsString, this.Caption)));
                            return;
                        }

                        break;

                    case PresentableUsage.ExistingDirectoryPath:
                        if (valueAsString == null || !Directory.Exists(valueAsString))
                        {
                            items.Add(ValidationItem.Create(this, "Value", this.UnsatisfiedStatus, string.Format("The directory \"{0}\" for \"{1}\" does not exist", valueAsString, this.Caption)));
                            return;
                        }

                        break;
                }

                // Reached by usages without a special case, and by the path usages after their
                // checks pass. A null or empty string fails here and returns.
                if (string.IsNullOrEmpty(valueAsString))
                {
                    items.Add(ValidationItem.Create(this, "Value", this.UnsatisfiedStatus, string.Format("Text value of {0} may not be empty", this.Caption)));
                    return;
                }
            }

            // Only non-string types can reach this point with a null value, because null strings
            // have already returned above. Value is read again through the getter.
            if (this.Value == null)
            {
                items.Add(ValidationItem.Create(this, "Value", this.UnsatisfiedStatus, string.Format("Value of {0} may not be empty", this.Caption)));
            }
        }

        private void OnBrowse()
        {
            // The browse request goes to the owner only if the owner implements
            // IPresentableBrowseCallback. Otherwise the command does nothing.
            this.ViewModel.As<IPresentableBrowseCallback>(c => c.NotifyBrowse(this.BrowseParameter));
        }
    }

    public class PresentablePropertyViewModel<TValue> : PresentablePropertyViewModel
    {
        public PresentablePropertyViewModel(
            IViewModel viewModel,
            IPresentableDescriptor descriptor,
            Func<object> getValue,
            Action<object> setValue,
            Type declarationType)
            : base(viewModel, typeof(TValue), descriptor, getValue, setValue, declarationType)
        {
        }

        /// <summary>
        /// The typed Value casts the boxed value, so a null from the getter throws when TValue is a
        /// non-nullable value type.
        /// </summary>
        public new TValue Value
        {
            get
            {
                return (TValue)base.Value;
            }

            set
            {
                base.Value = value;
            }
        }
    }

    public static class PresentablePropertyViewModelFactory
    {
        /// <summary>
        /// Returns false with a null result for properties that have no
        /// PresentablePropertyAttribute.
        /// </summary>
        public static bool TryCreate(out PresentablePropertyViewModel result, System.Reflection.PropertyInfo propertyInfo, IViewModel viewModel)
        {
            result = null;

            PresentablePropertyAttribute descriptor;
            if (!propertyInfo.TryGetAttribute(out descriptor))
            {
                return false;
            }

            // A setter delegate is supplied only when the property has a public setter. A private
            // or missing setter leaves the row read-only.
            var canSet = propertyInfo.CanWrite && propertyInfo.GetSetMethod() != null && propertyInfo.GetSetMethod().IsPublic;
            // The order must match the PresentablePropertyViewModel<TValue> constructor: owner,
            // descriptor, getter, setter, declaring type.
            var parameters = new object[]
                {
                    viewModel, descriptor, (Func<object>)(() => propertyInfo.GetValue(viewModel)), 
                    canSet ? (Action<object>)(value => propertyInfo.SetValue(viewModel, value)) : null, 
                    propertyInfo.DeclaringType
                };
            // The generic argument is the property's own type. For example, a bool property
            // becomes PresentablePropertyViewModel<bool>, so its Increment defaults to 1.
            var genericType = typeof(PresentablePropertyViewModel<>).MakeGenericType(propertyInfo.PropertyType);
            var propertyViewModel = genericType.CreateInstance<PresentablePropertyViewModel>(parameters);
            var notifier = viewModel as INotifyPropertyChanged;
            if (notifier != null)
            {
                notifier.PropertyChanged += (sender, args) =>
                    {
                        // string.Equals compares ordinally and case-sensitively, and changes to
                        // any other property are ignored.
                        if (!string.Equals(args.PropertyName, propertyInfo.Name))
                        {
                            return;
                        }

                        propertyViewModel.NotifyValueChanged();
                    };
            }

            result = propertyViewModel;
            return true;
        }
    }
}
