/*
 * Event data for a completed create-gadget request, carrying the name and connection description
 * passed to VirtualGadgetServices.CompleteCreateGadgetRequest; both values are set once.
 */
namespace Aldatro.Workbench.Framework.Model.GadgetModel.Services
{
    using System;

    public class CreateGadgetRequestCompletedEventArgs : EventArgs
    {
        public CreateGadgetRequestCompletedEventArgs(string name, string connectionDescription)
        {
            this.Name = name;
            this.ConnectionDescription = connectionDescription;
        }

        public string Name { get; private set; }

        public string ConnectionDescription { get; private set; }
    }
}
