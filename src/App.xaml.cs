using System.Windows;

namespace PetWaterPowerDock
{
    public partial class App : Application
    {
    }
}
