// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
	/// <summary>
	/// Combinable bit flags; Browse and Read are aliases sharing the values of Browsable and
	/// ReadOnly, not extra bits.
	/// </summary>
	[System.Flags]
	public enum PresentableUsage
	{
		None,

		FilePath = 1,
		DirectoryPath = 2,

		ExistingFilePath = 4,
		ExistingDirectoryPath = 8,

		Browsable = 16,
		Browse = Browsable,

		IpAddress = 32,
		Category = 64,
		Footer = 128,
		ReadOnly = 256,
		Read = ReadOnly,
		Text = 512
	}
}
