using System.Collections.Generic;
using System.Windows;

namespace Aldatro.Common.Presentation.Resources
{
	public interface IResourceDictionaryProvider
	{
		IEnumerable<ResourceDictionary> GetResourceDictionaries();
	}
}
