/*
 * Opens an about window whose label shows the program's name and version, and closes it on Exit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace CanaillePlus
{
    /// <summary>
    /// Logique d'interaction pour WindowAbout.xaml
    /// </summary>
    public partial class WindowAbout : Window
    {
        public WindowAbout()
        {
            InitializeComponent();

            // The name comes from the entry assembly, and the version comes from the string
            // resource.
            this.lblName.Content = Assembly.GetEntryAssembly().GetName().Name + " " + Properties.Resources.Version;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
