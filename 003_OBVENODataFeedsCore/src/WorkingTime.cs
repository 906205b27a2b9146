/*
 * Describes a weekly trading window for an exchange, from a start day and time to an end day and
 * time. It is stored in the WorkingTime table, serialized as a data contract and edited in a
 * property grid. IsWorkingTime tests whether a moment falls inside the window, and each setter
 * raises PropertyChanged only on a real change.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using LinqToDB.Mapping;
using Utils.Common.Localization;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using OBVENO.DataFeedsCore.Properties;

namespace OBVENO.DataFeedsCore
{
	[DataContract]
	[Table("WorkingTime")]
	public class WorkingTime : IEntity, INotifyPropertyChanged
	{
		private string _exchange;
		private DayOfWeek _startDay;
		private TimeSpan _startTime;
		private DayOfWeek _endDay;
		private TimeSpan _endTime;

		public WorkingTime()
		{
			// The default window runs from Monday 00:00 to Saturday 00:00, covering Monday through
			// Friday.
			StartDay = DayOfWeek.Monday;
			StartTime = TimeSpan.Zero;
			EndDay = DayOfWeek.Saturday;
			EndTime = TimeSpan.Zero;
		}

		#region Properties

		/// <summary>
		/// Browsable(false) hides the exchange from the grid, but it stays persisted and
		/// serialized.
		/// </summary>
		[DataMember, Browsable(false), Column]
		public string Exchange
		{
			[DebuggerStepThrough]
			get { return _exchange; }
			set { _exchange = value; }
		}

		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "StartDay")]
		[DataMember, Column, PropertyOrder(10)]
		public DayOfWeek StartDay
		{
			[DebuggerStepThrough]
			get { return _startDay; }
			set
			{
				if (_startDay == value)
					return;

				_startDay = value;
				OnPropertyChanged("StartDay");
			}
		}

		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "StartTime")]
		[DataMember, Column, PropertyOrder(20)]
		public TimeSpan StartTime
		{
			[DebuggerStepThrough]
			get { return _startTime; }
			set
			{
				if (_startTime == value)
					return;

				_startTime = value;
				OnPropertyChanged("StartTime");
			}
		}

		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "EndDay")]
		[DataMember, Column, PropertyOrder(30)]
		public DayOfWeek EndDay
		{
			[DebuggerStepThrough]
			get { return _endDay; }
			set
			{
				if (_endDay == value)
					return;

				_endDay = value;
				OnPropertyChanged("EndDay");
			}
		}

		[LocalizedCategory(typeof(Resources), "Common")]
		[LocalizedDisplayName(typeof(Resources), "EndTime")]
		[DataMember, Column, PropertyOrder(40)]
		public TimeSpan EndTime
		{
			[DebuggerStepThrough]
			get { return _endTime; }
			set
			{
				if (_endTime == value)
					return;

				_endTime = value;
				OnPropertyChanged("EndTime");
			}
		}

		[Browsable(false)]
		public EntityType EntityType { get { return EntityType.WorkingTime; } }

		#endregion

		public bool         IsWorkingTime(DateTime time)
		{
			// DayOfWeek values compare as numbers, with Sunday as 0 and Saturday as 6. Days
			// strictly between StartDay and EndDay pass on the day alone, and the two boundary
			// days also check the time. Example: Friday 15:00 is inside the default window because
			// Friday > Monday and Friday < Saturday, while Sunday 10:00 is outside because Sunday
			// < Monday.
			return (time.DayOfWeek == StartDay && time.TimeOfDay >= StartTime || time.DayOfWeek > StartDay) && 
				   (time.DayOfWeek == EndDay && time.TimeOfDay <= EndTime || time.DayOfWeek < EndDay);
		}

		public WorkingTime  Clone()
		{
			// Only the four window values are copied, so Exchange is left null on the copy.
			var wt = new WorkingTime();
			wt.StartDay = StartDay;
			wt.StartTime = StartTime;
			wt.EndDay = EndDay;
			wt.EndTime = EndTime;

			return wt;
		}

		public override string  ToString()
		{
			return string.Format("{0} {1} - {2} {3}", StartDay, StartTime, EndDay, EndTime);
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			var eh = PropertyChanged;
			if (eh != null)
				eh(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
