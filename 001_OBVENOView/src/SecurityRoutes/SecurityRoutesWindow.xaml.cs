/*
 * Modal dialog that lists the routes bound to its ItemsSource. OK asks routesControl to persist
 * its changes and then closes; Cancel closes without that call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace OBVENO.View.SecurityRoutes
{
    public partial class SecurityRoutesWindow : StyledWindow
    {
        #region Dependency Properties

        /// <summary>
        /// Typed as a plain IList with a null default; the editor binds an observable collection
        /// here.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IList), typeof(SecurityRoutesWindow), new UIPropertyMetadata(null));
        #endregion

        #region Public Properties

        public IList ItemsSource
        {
            get
            {
                return (IList)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }
        #endregion

        #region Event Handlers

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Runs before Close, so persisting happens only on the OK path and never after the
            // window has closed.
            routesControl.PersistChanges();
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        public SecurityRoutesWindow()
        {
            InitializeComponent();
        }
    }
}
