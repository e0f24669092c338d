// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.Validation
{
	/// <summary>
	/// Specifies the severity of a validation problem, or no problem at all.
	/// </summary>
	public enum ValidationStatus
	{
		/// <summary>
		/// Specifies that the status to be evaluated is more significant than <c>Ok</c>, but less significant than <c>Warning</c>.
		/// </summary>
		Info,

		/// <summary>
		/// Specifies that the status to be evaluated is more significant than <c>Ok</c>, but less significant than <c>Error</c>.
		/// </summary>
		Warning,

		/// <summary>
		/// Specifies that the status to be evaluated is the most significant, having a higher precedence than <c>Warning</c>, <c>Info</c>, or <c>Ok</c>.
		/// </summary>
		Error,

		/// <summary>
		/// Specifies that the status to be evaluated represents no validation problem, which is equal or less significant than <c>Info</c> and has a lower precedence than <c>Warning</c> and <c>Error</c>.
		/// </summary>
		Ok,
	}
}
