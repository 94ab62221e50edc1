/*
 * Code-behind for a WPF page; its constructor only loads the page's XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace PetWaterPowerDock
{
    public partial class UsbLoadPage : Page
    {
        /// <summary>
        /// USB负载的定时：是否使用定时，供电时长和断电时长。
        /// </summary>
        public UsbLoadPage()
        {
            InitializeComponent();
        }
    }
}
