/*
 * Code-behind for a WPF page; its constructor only loads the page's XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace PetWaterPowerDock
{
    public partial class TypecSlavePage : Page
    {
        /// <summary>
        /// Type-C角色：输入输出或仅输入。
        /// </summary>
        public TypecSlavePage()
        {
            InitializeComponent();
        }
    }
}
