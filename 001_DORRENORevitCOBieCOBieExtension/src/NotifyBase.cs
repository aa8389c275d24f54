/*
 * Lets subclasses announce property changes to INotifyPropertyChanged listeners by calling
 * OnPropertyChanged.
 */
using System.ComponentModel;

namespace DORRENO.Revit.COBie.COBieExtension
{
	public class NotifyBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		internal void OnPropertyChanged(string propName)
		{
			// With no subscribers the event is null, so nothing is raised.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
		}
	}
}
