// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
	public enum PresentableUsage
	{
		None,

		FilePath,
		DirectoryPath,

		ExistingFilePath,
		ExistingDirectoryPath,

		Browsable
	}
}
