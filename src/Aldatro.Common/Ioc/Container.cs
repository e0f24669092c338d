/*
 * MEF-backed IContainer that builds its catalog at construction by loading every assembly named
 * Aldatro.* with a .dll or .exe extension from the executing assembly's directory and its
 * subdirectories. Assemblies that fail to load are reported on the console and left out, so
 * construction continues. The container registers itself as the IContainer export. After that,
 * Resolve, ResolveAll and Register all act on the same CompositionContainer, which is disposed
 * with this object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

using Aldatro.Common.Logging;

namespace Aldatro.Common.Ioc
{
    [Export(typeof(IContainer))]
    public class Container : DisposableBase, IContainer, ILoggable
    {
        #region Fields

        private readonly CompositionContainer compositionContainer;

        #endregion

        #region Public properties

        public CompositionContainer CompositionContainer => compositionContainer;

        #endregion

        #region Constructors and Destructor

        public Container()
        {
            var validExtensions = new string[] { ".dll", ".exe" };
            // Extension matching ignores case, so .DLL also qualifies.
            Func<FileInfo, bool> doesFileExtensionMatch = fileInfo => validExtensions.Any(ext => string.Equals(fileInfo.Extension, ext, StringComparison.OrdinalIgnoreCase));

            Console.WriteLine("Scanning assemblies for composition");

            // Times the scan and the catalog build; the elapsed milliseconds go to the console.
            var sw = new Stopwatch();
            sw.Start();
            var directory = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory;

            // ToArray fixes the file list before loading; the loader returns null on failure, and
            // those entries are filtered out before catalogs are built.
            var assemblyCatalogs = directory.
                GetFiles("Aldatro.*", SearchOption.AllDirectories).
                Where(doesFileExtensionMatch).
                ToArray().
                Select(assemblyFileInfo =>
                {
                    try
                    {
                        var assembly = Assembly.LoadFrom(assemblyFileInfo.FullName);

                        Console.WriteLine($"Assembly {assembly.FullName} scanned");
                        return assembly;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception in Container.Constructor: " + ex.ToString());
                    }
                    return null;
                }).
                Where(a => a != null).
                Select(a => new AssemblyCatalog(a)).
                ToArray();

            var catalog = new AggregateCatalog(assemblyCatalogs);

            sw.Stop();
            Console.WriteLine($"Scanning assemblies required {sw.ElapsedMilliseconds}ms");

            compositionContainer = new CompositionContainer(catalog);
            // Makes this instance the value for IContainer imports, such as the container field of
            // ComposingPluginFactoryBase.
            AttributedModelServices.ComposeExportedValue<IContainer>(compositionContainer, this);
        }

        #endregion

        #region Public methods

        public TValue Resolve<TValue>()
        {
            // Returns default when nothing exports TValue; MEF throws if more than one export
            // matches.
            return compositionContainer.GetExportedValueOrDefault<TValue>();
        }

        public IEnumerable<TValue> ResolveAll<TValue>()
        {
            return compositionContainer.GetExportedValues<TValue>();
        }

        public void Register<TValue>(TValue value)
        {
            AttributedModelServices.ComposeExportedValue<TValue>(compositionContainer, value);
        }

        #endregion

        #region Methods

        protected override void DisposeManaged()
        {
            compositionContainer.Dispose();
        }

        #endregion
    }
}
