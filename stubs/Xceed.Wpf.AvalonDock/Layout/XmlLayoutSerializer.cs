// Stand-in for Xceed AvalonDock's layout serializer: a layout is the list of the contents shown
// (ContentId, IsActive), written as XML and read back from any element that has a ContentId; the
// callback opens each content, which then shows through the manager's sources.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
	public class LayoutSerializationCallbackEventArgs : EventArgs
	{
		public LayoutSerializationCallbackEventArgs(LayoutContent model)
		{
			Model = model;
		}

		public LayoutContent Model { get; }

		public object Content { get; set; }

		public bool Cancel { get; set; }
	}

	public class XmlLayoutSerializer
	{
		private readonly DockingManager manager;

		public XmlLayoutSerializer(DockingManager manager)
		{
			this.manager = manager;
		}

		public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

		public void Serialize(Stream stream)
		{
			var shown = manager.LayoutItems.Where(i => i.Visibility == Visibility.Visible && !string.IsNullOrEmpty(i.ContentId));
			new XDocument(new XElement("LayoutRoot", shown.Select(i => new XElement("LayoutContent", new XAttribute("ContentId", i.ContentId ?? string.Empty), new XAttribute("IsActive", ReferenceEquals(i.Model, manager.ActiveContent)))))).Save(stream);
		}

		public void Deserialize(Stream stream)
		{
			foreach (var element in XDocument.Load(stream).Descendants().Where(e => e.Attribute("ContentId") != null))
			{
				var model = new LayoutContent { ContentId = (string)element.Attribute("ContentId"), IsActive = (bool?)element.Attribute("IsActive") ?? false };
				var args = new LayoutSerializationCallbackEventArgs(model);
				LayoutSerializationCallback?.Invoke(this, args);
				if (!args.Cancel)
					model.Content = args.Content;
			}
		}
	}
}
