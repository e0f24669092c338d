/*
 * Lets each signal row register itself with the nearest enclosing SignalsVisualizerSectionView so
 * that section can render it. When the data context changes, it finds and caches that ancestor,
 * picks up its SignalViewModel and registers. It registers again on Loaded and unregisters on
 * Unloaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Aldatro.Workbench.Analyzer.PresentationModel.ViewModels;

namespace Aldatro.Workbench.Analyzer.Presentation.Views
{
    public partial class SignalView : UserControl
    {
        public static readonly DependencyProperty NormalizedSignalValueProperty =
            DependencyProperty.Register("NormalizedSignalValue", typeof(double), typeof(SignalView), new PropertyMetadata(default(double)));

        public double NormalizedSignalValue
        {
            get { return (double) GetValue(NormalizedSignalValueProperty); }
            set { SetValue(NormalizedSignalValueProperty, value); }
        }

        public SignalViewModel ViewModel { get; private set; }

        private SignalsVisualizerSectionView sectionView;


        public SignalView()
        {
            InitializeComponent();

            DataContextChanged += (d, e) =>
            {
                // The ancestor is only looked up here, so the Loaded and Unloaded handlers rely on
                // a data context change having happened first; with no ancestor found they do
                // nothing.
                sectionView = FindParent<SignalsVisualizerSectionView>(this);
                ViewModel = DataContext as SignalViewModel;
                sectionView?.AddSignalView(this);
            };

            Loaded += (d, e) =>
            {
                ViewModel = DataContext as SignalViewModel;
                sectionView?.AddSignalView(this);
            };
            Unloaded += (d, e) => { sectionView?.RemoveSignalView(this); };
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time, starting above child itself, and returns
        /// the first ancestor of type T, or null once the root is passed.
        /// </summary>
        public static T FindParent<T>(DependencyObject child)
            where T : DependencyObject
        {
            var parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null) return null;

            var parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return FindParent<T>(parentObject);
        }
    }
}
