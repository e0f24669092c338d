/*
 * Holds one item's id, interaction type, type label, 3D location, 3D size and colour. All values
 * are set once in the constructor and exposed through get-only properties, so an instance cannot
 * change after it is created.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Aldatro.Workbench.Analyzer.PresentationModel.ViewModels
{
    public class InformationViewModel
    {
        public InformationViewModel(int id, InteractionType interactionType, string type, Vector3D location, Vector3D size, Color color)
        {
            Id = id;
            InteractionType = interactionType;
            Type = type;

            Location = location;
            Size = size;
            Color = color;
        }

        public int Id { get; }

        public string Type { get; }

        public InteractionType InteractionType { get; }

        public Vector3D Location { get; }

        public Vector3D Size { get; }

        public Color Color { get; }
    }
}
