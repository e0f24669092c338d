// Stand-in for Xceed AvalonDock's docking manager: the docking UI is not rebuilt. It holds the
// contents that a layout opened, so that the layout can be saved again.
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;

using Xceed.Wpf.AvalonDock.Layout;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]

namespace Xceed.Wpf.AvalonDock
{
	public class DockingManager : ContentControl
	{
		public IList<LayoutContent> Contents { get; } = new List<LayoutContent>();
	}
}

namespace Xceed.Wpf.AvalonDock.Themes
{
	using System;

	public abstract class Theme
	{
		public abstract Uri GetResourceUri();
	}
}

namespace Xceed.Wpf.AvalonDock.Layout
{
	public class LayoutContent
	{
		public string ContentId { get; set; }

		public bool IsActive { get; set; }

		public bool CanFloat { get; set; }

		public object Content { get; set; }
	}
}
