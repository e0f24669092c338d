/*
 * Pairs a recorder with a selection flag that starts true, so every new recorder is included in
 * quick access bar commands.
 */
using Aldatro.Workbench.Framework.Model.Recordings;

namespace Aldatro.Workbench.Application.PresentationModel.ViewModels
{
    public class RecorderViewModel
    {
        public RecorderViewModel(IRecorder model)
        {
            Model = model;
            IsSelected = true;
        }

        public bool IsSelected { get; set; }

        public IRecorder Model { get; }
    }
}
