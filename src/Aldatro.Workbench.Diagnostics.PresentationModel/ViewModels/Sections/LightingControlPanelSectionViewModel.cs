/*
 * Section view model for lighting control items, captioned "Control Panel". Its subscribe and
 * unsubscribe overrides only call the base versions, so all behaviour comes from the base class.
 */
using System.ComponentModel.Composition;

using Aldatro.Workbench.Diagnostics.Model.ProjectItems;


namespace Aldatro.Workbench.Diagnostics.PresentationModel.ViewModels.Sections
{
    [Export]
    public class LightingControlPanelSectionViewModel :
        DiagnosticsControlPanelDeviceSectionViewModel<LightingControlProjectItem>
    {
        protected LightingControlPanelSectionViewModel() : base("Control Panel")
        {
        }


        protected override void OnSubscribeToModel()
        {
            base.OnSubscribeToModel();
        }


        protected override void OnUnsubscribeFromModel()
        {
            base.OnUnsubscribeFromModel();
        }
    }
}
