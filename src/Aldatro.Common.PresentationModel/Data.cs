using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Aldatro.Common.PresentationModel
{
	/// <summary>
	/// A plain data object that notifies changes of its properties.
	/// </summary>
	public abstract class Data : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
