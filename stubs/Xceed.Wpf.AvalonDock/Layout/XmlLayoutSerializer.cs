// Stand-in for Xceed AvalonDock's layout serializer: a layout is the list of its contents
// (ContentId, IsActive), written as XML and read back from any element that has a ContentId.
using System;
using System.IO;
using System.Linq;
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
			new XDocument(new XElement("LayoutRoot", manager.Contents.Select(c => new XElement("LayoutContent", new XAttribute("ContentId", c.ContentId ?? string.Empty), new XAttribute("IsActive", c.IsActive))))).Save(stream);
		}

		public void Deserialize(Stream stream)
		{
			manager.Contents.Clear();
			foreach (var element in XDocument.Load(stream).Descendants().Where(e => e.Attribute("ContentId") != null))
			{
				var model = new LayoutContent { ContentId = (string)element.Attribute("ContentId"), IsActive = (bool?)element.Attribute("IsActive") ?? false };
				var args = new LayoutSerializationCallbackEventArgs(model);
				LayoutSerializationCallback?.Invoke(this, args);
				if (args.Cancel)
					continue;
				model.Content = args.Content;
				manager.Contents.Add(model);
			}
		}
	}
}
