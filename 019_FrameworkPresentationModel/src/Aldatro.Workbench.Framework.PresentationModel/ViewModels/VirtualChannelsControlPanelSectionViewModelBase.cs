namespace Aldatro.Workbench.Framework.PresentationModel.ViewModels
{
    /// <summary>
    ///     Base of the control panel sections of documents whose model reads virtual channels.
    /// </summary>
    public abstract class VirtualChannelsControlPanelSectionViewModelBase<TModel> : SectionViewModelBase<TModel>
    {
        protected VirtualChannelsControlPanelSectionViewModelBase()
            : base(null, caption: "Control Panel")
        {
        }
    }
}
