namespace Aldatro.Common.Utils
{
	/// <summary>
	/// The values are explicit and not in declaration order. default(RangeRelation) is Separate,
	/// which is 0.
	/// </summary>
	public enum RangeRelation
	{
		/// <summary>
		/// The ranges are located next to each other with no overlap or gap.
		/// </summary>
		Contiguous = 2,

		/// <summary>
		/// The ranges are not overlapping, but they aren't lying next to each other either - i.e. there is a gap between them. This is the default state of two entirely separate ranges.
		/// </summary>
		Separate = 0,

		/// <summary>
		/// The ranges overlap.
		/// </summary>
		Overlapping = 1

	}
}
