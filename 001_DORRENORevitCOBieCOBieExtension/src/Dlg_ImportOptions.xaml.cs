/*
 * Dialog that edits the caller's ImportVM in place: the radio buttons write the contact import
 * mode into it, and OK closes with true so the caller reads the choices afterwards.
 */
using System.Windows;
using DORRENO.Revit.COBie.COBieExtension.Contacts;

namespace DORRENO.Revit.COBie.COBieExtension
{
	/// <summary>
	/// Interaction logic for Dlg_ImportOptions.xaml
	/// </summary>
	public partial class Dlg_ImportOptions : Window
	{
		public ImportVM myVM { get; set; }

		public Dlg_ImportOptions(ImportVM vm)
		{
			InitializeComponent();
			myVM = vm;
			DataContext = myVM;
			rb_AddIgnore.IsChecked = true;
		}

		private void rb_Mode_Checked(object sender, RoutedEventArgs e)
		{
			if(sender == rb_Replace) {
				myVM.ContactImportMode = ContactDialogVM.ImportMode.Replace;
			}
			else if(sender == rb_AddOverwrite) {
				myVM.ContactImportMode = ContactDialogVM.ImportMode.AddOverwrite;
			}
			else {
				// Any other sender, rb_AddIgnore included, sets AddIgnore.
				myVM.ContactImportMode = ContactDialogVM.ImportMode.AddIgnore;
			}
		}

		private void btn_OK_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
