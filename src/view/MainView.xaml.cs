/*
 * Main window that creates a MainVM as its data context, lets the user drag it by a border and
 * passes that view model to pages loaded in its frame.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using PetWaterPowerDock.viewmodel;

namespace PetWaterPowerDock.view
{
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
            this.DataContext = new MainVM();
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void ParamSettingNavigation_LoadCompleted(object sender, NavigationEventArgs e)
        {
            FrameworkElement content = ParamSettingNavigation.Content as FrameworkElement;
            if (content == null)
            {
                return;
            }
            // Pages shown in a Frame do not inherit the window's DataContext, so it is copied here
            // after each load.
            content.DataContext = this.DataContext;
        }
    }
}
