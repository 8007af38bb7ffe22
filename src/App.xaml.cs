using System.Windows;
namespace CanaillePlus {
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application {
    }
}
