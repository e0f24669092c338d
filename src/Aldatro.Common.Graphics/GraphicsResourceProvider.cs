/*
 * Exported to MEF as an IResourceDictionaryProvider, this supplies two WPF resource dictionaries
 * from this assembly: the general resources and the default template of the D3D image control.
 * Both pack URIs are built against the assembly of this type.
 */
using Aldatro.Common.Utils;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Aldatro.Common.Presentation.Resources;
using System.Reflection;

namespace Aldatro.Common.Graphics
{
    [Export(typeof(IResourceDictionaryProvider))]
    public class GraphicsResourceProvider : IResourceDictionaryProvider
    {
        /// <summary>
        /// Because of yield return, every enumeration builds new dictionary instances.
        /// </summary>
        public IEnumerable<System.Windows.ResourceDictionary> GetResourceDictionaries()
        {
            yield return new System.Windows.ResourceDictionary
            {
                Source = PackUriHelper.CreateUri("src/Aldatro.Common.Graphics/Assets/Resources.xaml", GetType().Assembly)
            };
            yield return new System.Windows.ResourceDictionary
            {
                Source = PackUriHelper.CreateUri("src/Aldatro.Common.Graphics/Assets/DefaultTemplates/D3DImageControl.xaml", GetType().Assembly)
            };
        }
    }
}
