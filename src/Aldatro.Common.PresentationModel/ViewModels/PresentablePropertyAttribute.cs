/*
 * Attribute that marks a view-model property for presentation. It carries the caption, category
 * and order, plus validation settings and Type references to helper classes.
 */
using System;

using Aldatro.Common.PresentationModel.Validation;

namespace Aldatro.Common.PresentationModel.ViewModels
{
	public class PresentablePropertyAttribute : Attribute, IPresentableDescriptor
	{
		/// <summary>
		/// By default a property is validatable, reports Error when unsatisfied, has Index 0, and
		/// sits in the "" category, which is the category PresentableViewModelBase.Fields reads.
		/// </summary>
		public PresentablePropertyAttribute (string caption, int index = 0, string category = "")
		{
			Caption = caption;
			Category = category;
			Index = index;
			UnsatisfiedStatus = ValidationStatus.Error;
			IsValidatable = true;
		}

		public string Caption { get; private set; }

		public string Category { get; private set; }

		public int Index { get; private set; }

		public string Description { get; set; }

		public string Unit { get; set; }

		public bool IsRequired { get; set; }

		public bool IsValidatable { get; set; }

		public ValidationStatus UnsatisfiedStatus { get; set; }

		public PresentableUsage Usage { get; set; }

		public PresentableFlags Flags { get; set; }

		public object MinValue { get; set; }

		public object MaxValue { get; set; }

		public object Increment { get; set; }

		public string RadioGroup { get; set; }

		public object BrowseParameter { get; set; }

		public Type Validator { get; set; }

		public Type Options { get; set; }

		public Type Enabler { get; set; }

		public Type VisibilityEnabler { get; set; }

		public string BrowsingKey { get; set; }
	}
}
