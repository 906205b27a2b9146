/*
 * Base for settings objects that AppSettings stores. Each one names its group path and Id, and
 * raises PropertyChanged so that changes queue an automatic save. Handlers are added and removed
 * without a lock, through compare-and-swap on the delegate field.
 */
using System.ComponentModel;
using System.Threading;


namespace Utils.Common.Settings
{
	public abstract class BaseSettings : INotifyPropertyChanged
	{
		#region Fields

		private PropertyChangedEventHandler _propertyChanged;

		#endregion

		#region Properties

		public abstract string SettingsGroup { get; }

		public abstract string Id { get; }

		#endregion

		#region Events

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				var prev = _propertyChanged;
				PropertyChangedEventHandler curr;
				// A handler is combined with the current delegate and the result is published only
				// if the field still holds that delegate. If another thread changed it in between,
				// the loop retries with the new value.
				do
				{
					curr = prev;
					var next = (PropertyChangedEventHandler)System.Delegate.Combine(curr, value);
					prev = Interlocked.CompareExchange(ref _propertyChanged, next, curr);
				}
				while (prev != curr);
			}

			remove
			{
				var prev = _propertyChanged;
				PropertyChangedEventHandler curr;
				do
				{
					curr = prev;
					var next = (PropertyChangedEventHandler)System.Delegate.Remove(curr, value);
					prev = Interlocked.CompareExchange(ref _propertyChanged, next, curr);
				}
				while (prev != curr);
			}
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// The field is read once by the null-conditional call, so a handler removed at the
			// same moment cannot cause a null invocation.
			_propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
