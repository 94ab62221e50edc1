/*
 * Code-behind of a WPF page that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace PetWaterPowerDock
{
    public partial class TypecMasterPage : Page
    {
        public TypecMasterPage()
        {
            InitializeComponent();
        }
    }
}
