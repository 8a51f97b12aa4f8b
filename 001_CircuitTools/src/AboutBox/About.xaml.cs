using Melmevo.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace CircuitTools.AboutBox
{
	/// <summary>
	/// Interaction logic for About.xaml
	/// </summary>
	public partial class About : Window
	{
		public About()
		{
			InitializeComponent();
			// Application.Current.MainWindow must already exist when this window is built, because
			// its title is read here and again on the next line.
			Title = String.Format((string)Application.Current.Resources["About"] + " {0}", Application.Current.MainWindow.Title);
			product.Text = Application.Current.MainWindow.Title;

			Assembly currentAssembly = Assembly.GetEntryAssembly();
			// The VersionFormat resource is a composite format string whose {0} receives the
			// version.
			version.Text = String.Format((string)Application.Current.Resources["VersionFormat"], AssemblyInformation.Version(currentAssembly));
			company.Text = AssemblyInformation.Copyright(currentAssembly);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			//Remove the non-resizable elements for a resizable About window for small monitors
			ClearValue(Window.SizeToContentProperty);
			MainGrid.ClearValue(FrameworkElement.WidthProperty);
			MainGrid.ClearValue(FrameworkElement.HeightProperty);
		}

		private void OnLicenseLinkRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
		{
			string exeLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// The link URI is used as a path relative to the assembly folder, so "License.txt"
			// opens that folder's License.txt with its associated program, since UseShellExecute
			// is true.
			Process.Start(new ProcessStartInfo(Path.Combine(exeLocation, e.Uri.ToString())) { UseShellExecute = true });
		}
	}
}
