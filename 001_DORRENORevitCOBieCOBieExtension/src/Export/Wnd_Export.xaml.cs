/*
 * Collects export settings in an ExportVM bound to the window and lets the user pick an .xlsx
 * path. Before closing with DialogResult true, it rejects an empty path and creates a missing
 * target folder. In append mode it also requires the file to exist, offering to switch to
 * create-new mode instead. Cancel closes with DialogResult false.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace DORRENO.Revit.COBie.COBieExtension.Export
{
	/// <summary>
	/// Interaction logic for Wnd_Export.xaml
	/// </summary>
	public partial class Wnd_Export : Window
	{
		public ExportVM myVM { get; set; }
		public Wnd_Export()
		{
			InitializeComponent();

			myVM = new ExportVM();
			this.DataContext = myVM;
		}

		private void button2_Click(object sender, RoutedEventArgs e)
		{
			#region File Path Validation
			// First, check that file path is not empty
			if (String.IsNullOrEmpty(myVM.FilePath))
			{
				MessageBox.Show("You must enter a file path to export.", "Path Missing",
					MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}

			// Second, check if file path is valid and target folder exists; create it if necessary
			try
			{
				// Any exception while resolving or creating the folder, such as one from invalid
				// path characters, is reported as an invalid path.
				String dir = System.IO.Path.GetDirectoryName(myVM.FilePath);
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
			}
			catch
			{
				MessageBox.Show("File path is not valid.", "Invalid Path",
					MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}


			// Declining keeps the window open so the path can be corrected, while accepting flips
			// both mode flags and proceeds to close.
			if (myVM.AppendExisting && !File.Exists(myVM.FilePath))
			{
				if (MessageBox.Show("File does not exist. You must specify an existing file to use 'Append to Existing' mode.  Would you like to switch to 'Create New'?",
					"Invalid File", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					myVM.AppendExisting = false;
					myVM.CreateNew = true;
				}
				else
				{
					return;
				}
			}
			#endregion

			DialogResult = true;
			this.Close();
		}

		private void button1_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			this.Close();
		}

		private void button3_Click(object sender, RoutedEventArgs e)
		{
			// The overwrite warning follows CreateNew, since append mode is meant to target a file
			// that already exists.
			SaveFileDialog saveFile = new SaveFileDialog()
			{
				AddExtension = true,
				CheckFileExists = false,
				CheckPathExists = true,
				DefaultExt = ".xlsx",
				DereferenceLinks = true,
				Filter = "Excel Files (*.xlsx)|*.xlsx",
				OverwritePrompt = myVM.CreateNew,
				Title = "Select Location for New File"
			};

			if (saveFile.ShowDialog() != true) return;

			// If the user declines switching modes, the chosen file is discarded and FilePath
			// keeps its previous value.
			if (myVM.AppendExisting && !File.Exists(saveFile.FileName))
			{
				if (MessageBox.Show("File does not exist. You must specify an existing file to use 'Append to Existing' mode.  Would you like to switch to 'Create New'?",
					"Invalid File", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
				{
					myVM.CreateNew = true;
					myVM.AppendExisting = false;
					myVM.FilePath = saveFile.FileName;
				}
			}
			else
			{
				myVM.FilePath = saveFile.FileName;
			}
		}
	}
}
