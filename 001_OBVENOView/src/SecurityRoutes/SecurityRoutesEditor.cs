/*
 * Edits the routes of a SecurityRouteCache held in a dependency property. The edit button copies
 * the cache's routes into an observable collection and binds that collection as the items source
 * of a modal SecurityRoutesWindow. Once the dialog closes, it clears the cache and refills it from
 * the collection.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using OBVENO.DataFeedsCore;

namespace OBVENO.View.SecurityRoutes
{
    public partial class SecurityRoutesEditor
    {
        #region Dependency Properties

        public static readonly DependencyProperty SecurityRoutesProperty = DependencyProperty.Register(nameof(SecurityRoutes), typeof(SecurityRouteCache), typeof(SecurityRoutesEditor), new UIPropertyMetadata(null));
        #endregion

        #region Public Properties

        public SecurityRouteCache SecurityRoutes
        {
            get
            {
                return (SecurityRouteCache)GetValue(SecurityRoutesProperty);
            }
            set
            {
                SetValue(SecurityRoutesProperty, value);
            }
        }
        #endregion

        #region Event Handlers

        private void EditBtn_Click(object sender, RoutedEventArgs e)
        {
            var window = new SecurityRoutesWindow { Owner = Application.Current.MainWindow };
            // The window works on this copy, not on the cache itself, until the write-back below.
            var routes = new ObservableCollection<SecurityRoute>(SecurityRoutes.GetRoutes());
            BindingOperations.SetBinding(window, SecurityRoutesWindow.ItemsSourceProperty, new Binding { Source = routes });
            window.ShowDialog();
            // ShowDialog blocks until the window closes, so this write-back runs after the dialog
            // ends, whether it was closed with OK or Cancel.
            SecurityRoutes.Clear();
            SecurityRoutes.Add(routes);
        }
        #endregion

        public SecurityRoutesEditor()
        {
            InitializeComponent();
        }
    }
}
