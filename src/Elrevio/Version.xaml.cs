/*
 * About window that shows the model name from CommonData and the file version of the running
 * assembly. The link button passes its own text to Process.Start, and the other button closes the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Diagnostics;
using System.Reflection;

namespace Elrevio
{
    /// <summary>
    /// Version.xaml の相互作用ロジック
    /// </summary>
    public partial class Version : Window
    {
        public Version()
        {
            InitializeComponent();

            this.Width = 256;
            this.Height = 360;

            lblModelName.Content = CommonData.ModelName;
            lblSoftwareVersion.Content = GetSoftwareVersion();
        }
        private void btnInformation_Click(object sender, RoutedEventArgs e)
        {
                Close();
        }
        private void LinkButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(LinkButton.Text);
        }

        private string GetSoftwareVersion()
        {
            // Reads FileVersion from the version resource of the assembly file on disk.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

    }
}
