/*
 * Chooses a style for each docked layout item by its view model kind: documents get DocumentStyle,
 * utilities get UtilityStyle, and anything else falls back to StyleSelector.
 */
namespace Aldatro.Workbench.Application.Presentation.Selectors
{
  using System.Windows;
  using System.Windows.Controls;

  using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

  public class LayoutItemStyleSelector : StyleSelector
  {
    #region Public Properties

    public Style DocumentStyle { get; set; }

    public Style UtilityStyle { get; set; }

    #endregion

    #region Public Methods and Operators

    public override Style SelectStyle(object item, DependencyObject container)
    {
      // Checked first, so an item implementing both interfaces gets DocumentStyle.
      if (item is IDocumentViewModel)
        return DocumentStyle;
      if (item is IUtilityViewModel)
        return UtilityStyle;
      return base.SelectStyle(item, container);
    }

    #endregion
  }
}
