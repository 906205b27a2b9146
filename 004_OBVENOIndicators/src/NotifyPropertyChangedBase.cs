/*
 * Gives settings and series classes property change notification. Handlers are added and removed
 * without a lock, by retrying a compare-and-exchange on the delegate field. SetProperty stores a
 * value, raises PropertyChanged under the calling member's name, then runs an optional callback,
 * all only when the value actually changed.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace OBVENO.Indicators
{
	public class NotifyPropertyChangedBase : INotifyPropertyChanged
	{
		private PropertyChangedEventHandler _propertyChanged;
		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				PropertyChangedEventHandler handler2;
				var handler = _propertyChanged;
				// If another thread swapped the delegate between the read and the exchange,
				// CompareExchange returns that newer list and the combine is redone on it, so no
				// handler is lost.
				do
				{
					handler2 = handler;
					var handler3 = (PropertyChangedEventHandler)Delegate.Combine(handler2, value);

					handler = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, handler3, handler2);
				} while (handler != handler2);
			}
			remove
			{
				PropertyChangedEventHandler handler2;
				var handler = _propertyChanged;
				do
				{
					handler2 = handler;
					var handler3 = (PropertyChangedEventHandler)Delegate.Remove(handler2, value);
					handler = System.Threading.Interlocked.CompareExchange(ref _propertyChanged, handler3, handler2);
				} while (handler != handler2);
			}
		}

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Copying to a local means a handler removed on another thread after the null check
			// cannot turn the call into a null invoke.
			var handler = _propertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		protected void SetProperty<TProperty>(ref TProperty store, TProperty value, [CallerMemberName] string propertyName = null, Action onChanged = null)
		{
			// Uses object.Equals, so equal values, including two nulls, raise no event and skip
			// onChanged.
			if (Equals(store, value))
			{
				return;
			}

			store = value;
			RaisePropertyChanged(propertyName);

			if (onChanged != null)
			{
				onChanged();
			}
		}
	}
}
