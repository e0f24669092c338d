// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
    /// <summary>
    /// Receives a browse request whose parameter is passed through untyped.
    /// </summary>
    public interface IPresentableBrowseCallback
    {
        void NotifyBrowse(object parameter);
    }
}
