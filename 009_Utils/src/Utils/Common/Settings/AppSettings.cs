/*
 * Loads settings objects from a SettingsGroup tree and saves them again in the background after
 * they change. Registered objects report changes through PropertyChanged, and MarkChanged queues
 * them and starts a ten-second timer. Save runs on the timer thread: it takes the queue under the
 * lock, writes each entry to the group named by its SettingsGroup path, and logs failures per
 * entry. The _busy flag, _changed and _timer are all guarded by _syncRoot. Dispose fires the timer
 * at once and then waits on _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

using Utils.Common.Collections;
using Utils.Common.Logging;
using Utils.Common.Serialization;

namespace Utils.Common.Settings
{
	public class AppSettings
	{
		#region Fields

		private readonly Dictionary<string, BaseSettings> _registered = new Dictionary<string, BaseSettings>();
		private readonly List<BaseSettings> _changed = new List<BaseSettings>();
		private readonly SettingsGroup _settingsGroup;

		/// <summary>
		/// Used both as the first delay and as the repeat period of the save timer.
		/// </summary>
		private readonly TimeSpan _dueInterval = TimeSpan.FromSeconds(10);
		private Timer _timer;
		private readonly SyncRoot _syncRoot = new SyncRoot();
		private bool _busy;

		#endregion

		#region Constructor

		public AppSettings(SettingsGroup settingsGroup)
		{
			if (settingsGroup == null)
			{
				throw new ArgumentNullException("settingsGroup");
			}

			_settingsGroup = settingsGroup;
		}

		#endregion

		#region Properties

		public IEnumerable<BaseSettings> RegisteredSettings
		{
			get
			{
				// Returns a copy, so callers can enumerate while settings are registered or
				// removed.
				return _registered.Values.ToArray();
			}
		}

		public SettingsGroup SettingsGroup
		{
			get
			{
				return _settingsGroup;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// The fresh instance is loaded through its owning group and then registered. Register
		/// throws InvalidOperationException when an object with the same Id is already registered.
		/// </summary>
		public T Load<T>()
			where T : BaseSettings, new()
		{
			T settings = LoadInternal(new T());
			Register(settings);

			return settings;
		}

		public void Register<T>(T settings)
			where T : BaseSettings
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}

			if (_registered.ContainsKey(settings.Id))
			{
				throw new InvalidOperationException("Setting '" + settings.Id + "' is already registered in AppSettings.");
			}

			// Subscribing before adding to the dictionary means any later property change reaches
			// MarkChanged.
			settings.PropertyChanged += OnPropertyChanged;
			_registered.Add(settings.Id, settings);
		}

		public void UnRegister<T>(T settings)
			where T : BaseSettings
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}

			settings.PropertyChanged -= OnPropertyChanged;
			// Removing an Id that is not present does nothing. Entries already queued in _changed
			// are still saved.
			_registered.Remove(settings.Id);
		}

		#endregion

		#region Methods: Auto save

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			MarkChanged((BaseSettings)sender);
		}

		public void MarkChanged<T>(T settings)
			where T : BaseSettings
		{
			lock (_syncRoot)
			{
				// _changed is a list, so an object marked twice before a save is written twice in
				// that run.
				_changed.Add(settings);

				// A timer is created only when there is none and no save is running; from then on
				// the periodic timer drains the queue.
				if (!_busy && _timer == null)
				{
					_timer = new Timer(Save, null, _dueInterval, _dueInterval);
				}
			}
		}

		public void Dispose()
		{
			lock (_syncRoot)
			{
				if (_timer == null)
				{
					return;
				}

				_syncRoot.Reset();
				// Making the timer due immediately forces a final save of queued changes; the wait
				// below happens outside the lock so Save can take it.
				_timer.Change(TimeSpan.Zero, _dueInterval);
			}

			_syncRoot.Wait();
		}

		#endregion

		#region Private

		/// <summary>
		/// Resolves the owning group and calls its Load with the object's Id, passing a factory
		/// that returns the fresh instance. If the loaded object is not a T, the as-cast gives null
		/// and Register then throws ArgumentNullException.
		/// </summary>
		private T LoadInternal<T>(T self)
			where T : BaseSettings, new()
		{
			if (self == null)
			{
				throw new ArgumentNullException("self");
			}

			SettingsGroup owner = GetSettingsOwner(self);
			return owner.Load(self.Id, () => self) as T;
		}

		private SettingsGroup GetSettingsOwner(BaseSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException("settings");
			}

			if (settings.SettingsGroup.IsNullOrEmpty())
			{
				return _settingsGroup;
			}
			else
			{
				// The SettingsGroup string is a slash path walked from the root group. For example
				// "Audio//Devices/" splits into "Audio" and "Devices" because empty parts are
				// dropped.
				var path = settings.SettingsGroup.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				var owner = _settingsGroup;
				foreach (var item in path)
				{
					owner = owner.GetSubGroup(item);
				}

				return owner;
			}
		}

		private void Save(object state)
		{
			IEnumerable<BaseSettings> toChange;

			lock (_syncRoot)
			{
				// A timer tick that arrives while a previous save is still running returns at
				// once; the queued items wait for the next tick.
				if (_busy)
				{
					return;
				}

				_busy = true;
				// The copy is taken under the same lock that MarkChanged uses, so items added
				// during the save loop go to the next run.
				toChange = _changed.CopyAndClear();
			}

			try
			{
				foreach (var item in toChange)
				{
					try
					{
						var owner = GetSettingsOwner(item);
						owner.Save(item.Id, item);
					}
					catch (Exception ex)
					{
						// A failure in one item is logged and does not stop the remaining items
						// from being saved.
						LoggerHelper.LogError(this, "Failed to save: SettingsGroup = {0}, Id = {1}, Error = {2}.", item.SettingsGroup, item.Id, ex);
					}
				}
			}
			finally
			{
				lock (_syncRoot)
				{
					_busy = false;
				}

				// Called after _busy is cleared, so a thread in Dispose's Wait resumes only once
				// this save run has finished.
				_syncRoot.Pulse();
			}
		}

		#endregion
	}
}
