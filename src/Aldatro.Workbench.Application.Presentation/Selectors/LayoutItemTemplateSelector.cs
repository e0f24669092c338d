/*
 * Adds one fallback to AdvancedTemplateSelector: a document view model that the base selector
 * gives no template gets DefaultDocumentTemplate.
 */
namespace Aldatro.Workbench.Application.Presentation.Selectors
{
  using System.Windows;

  using Aldatro.Common.Presentation.TemplateSelectors;
  using Aldatro.Workbench.Framework.PresentationModel.ViewModels;

  public class LayoutItemTemplateSelector : AdvancedTemplateSelector
  {
    #region Public Properties

    public DataTemplate DefaultDocumentTemplate { get; set; }

    #endregion

    #region Public Methods and Operators

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      DataTemplate result = base.SelectTemplate(item, container);
      // Only documents fall back; any other item the base does not match stays null.
      if (result == null && item is IDocumentViewModel)
        result = DefaultDocumentTemplate;
      return result;
    }

    #endregion
  }
}
