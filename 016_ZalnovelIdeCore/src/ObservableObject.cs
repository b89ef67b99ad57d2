/*
 * Raises PropertyChanged for subclasses; each raise that reaches a handler then sleeps 5 ms on the
 * raising thread.
 */
using System.ComponentModel;
using System.Threading;

namespace Zalnovel.Ide.Core
{
	public abstract class ObservableObject : INotifyPropertyChanged
	{
		#region INotifyPropertyChanged Members

		public virtual void RaisePropertyChanged(string propertyName)
		{
			OnPropertyChanged(propertyName);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// The local copy keeps a handler that is removed between the check and the call from
			// causing a null invocation.
			PropertyChangedEventHandler LPropertyChanged = PropertyChanged;
			if (LPropertyChanged != null)
			{
				var e = new PropertyChangedEventArgs(propertyName);
				LPropertyChanged(this, e);
				Thread.Sleep(5);
			}
		}
		#endregion // INotifyPropertyChanged Members
	}
}
