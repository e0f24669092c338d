using System.Windows;
using System.Windows.Controls;

namespace Aldatro.Common.Presentation.TemplateSelectors
{
	/// <summary>
	/// Selects the data template that the resources of the container (or the application) hold for the item's type or one of its base types.
	/// </summary>
	public class AdvancedTemplateSelector : DataTemplateSelector
	{
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			var element = container as FrameworkElement;
			for (var type = item?.GetType(); type != null && element != null; type = type.BaseType)
			{
				var template = element.TryFindResource(new DataTemplateKey(type)) as DataTemplate;
				if (template != null)
					return template;
			}
			return base.SelectTemplate(item, container);
		}
	}
}
