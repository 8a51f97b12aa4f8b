/*
 * Plays the quick-start video from the Documentation folder beside the program's assembly as soon
 * as the window opens, and one button toggles play and pause; when the file is absent, a notice
 * shows instead and the button is disabled.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace CircuitTools
{
	/// <summary>
	/// Interaction logic for QuickStart.xaml: plays the quick-start video installed beside the program.
	/// </summary>
	public partial class QuickStart : Window
	{
		/// <summary>
		/// Tracks the player's state, since the button's click reads it to choose between pausing
		/// and playing.
		/// </summary>
		private bool isPlaying;

		public QuickStart()
		{
			InitializeComponent();

			string videoPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Documentation", "Circuit Tools Quick Start.mp4");
			if (File.Exists(videoPath))
			{
				video.Source = new Uri(videoPath);
				video.Play();
				isPlaying = true;
			}
			else
			{
				videoMissing.Visibility = Visibility.Visible;
				playPauseButton.IsEnabled = false;
			}
		}

		private void OnPlayPauseButtonClick(object sender, RoutedEventArgs e)
		{
			if (isPlaying)
			{
				video.Pause();
			}
			else
			{
				video.Play();
			}

			isPlaying = !isPlaying;
		}

		private void OnClosed(object sender, EventArgs e)
		{
			video.Close();
		}
	}
}
