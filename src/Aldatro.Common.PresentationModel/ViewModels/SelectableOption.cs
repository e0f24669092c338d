/*
 * Pairs a display caption with a value, and shows the caption as its string form.
 */
namespace Aldatro.Common.PresentationModel.ViewModels
{
	public class SelectableOption <TValue>
	{
		public SelectableOption (string caption, TValue value)
		{
			Caption = caption;
			Value = value;
		}

		public string Caption { get; }

		public TValue Value { get; }

		public override string ToString ()
		{
			return Caption;
		}
	}
}
