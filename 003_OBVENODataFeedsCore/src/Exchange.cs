/*
 * Describes a trading venue that is stored in the Exchange table and edited in a property grid,
 * and answers time questions about its trading sessions. The TimeZone id and TimeZoneInfo are kept
 * in step, and times given in UTC are turned into exchange-local time before being matched against
 * the WorkingTimes list. GetWorkingTime picks the first matching entry, GetWorkingDateTime widens
 * that entry into concrete start and end dates around the moment, and the session, week and month
 * checks compare those results for two moments. Property setters raise PropertyChanged only when
 * the value actually changes.
 */
namespace OBVENO.DataFeedsCore
{
	using OBVENO.DataFeedsCore.Properties;

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using System.Runtime.Serialization;

	using LinqToDB.Mapping;

	using Utils.Common.Localization;

	using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

	[DataContract]
	[Table(nameof(Exchange))]
	public class Exchange : IEntity, INotifyPropertyChanged, IKnowSession
	{
		#region Fields

		private string _code;
		private string _exchangeCode;
		private string _name;
		private string _country;
		private string _timeZone;
		/// <summary>
		/// Cache of the zone named by _timeZone; both setters and the conversion methods keep the
		/// two fields in step.
		/// </summary>
		private TimeZoneInfo _timeZoneInfo;
		private List<WorkingTime> _workingTimes;
		private bool _convertTradeTimeToLocal;

		#endregion

		#region Properties

		[LocalizedDisplayName(typeof(Resources), nameof(Code))]
		[PrimaryKey]
		[PropertyOrder(10)]
		[LocalizedCategory(typeof(Resources), nameof(Resources.Common))]
		[DataMember] public string Code
		{
			get => this._code;
			set
			{
				// Equal values return early, so assigning the same value raises no change event.
				if (this._code == value)
					return;

				this._code = value;
				this.OnPropertyChanged(nameof(this.Code));
			}
		}

		/// <summary>
		/// Stored in the column named Exchange, not ExchangeCode.
		/// </summary>
		[LocalizedDisplayName(typeof(Resources), nameof(ExchangeCode))]
		[Column(nameof(Exchange))]
		[PropertyOrder(20)]
		[LocalizedCategory(typeof(Resources), nameof(Resources.Common))]
		[DataMember] public string ExchangeCode
		{
			get => this._exchangeCode;
			set
			{
				if (this._exchangeCode == value)
					return;

				this._exchangeCode = value;
				this.OnPropertyChanged(nameof(this.ExchangeCode));
			}
		}

		[LocalizedDisplayName(typeof(Resources), nameof(Name))]
		[Column]
		[PropertyOrder(30)]
		[LocalizedCategory(typeof(Resources), nameof(Resources.Common))]
		[DataMember] public string Name
		{
			get => this._name;
			set
			{
				if (this._name == value)
					return;

				this._name = value;
				this.OnPropertyChanged(nameof(this.Name));
			}
		}

		[LocalizedDisplayName(typeof(Resources), nameof(Country))]
		[Column]
		[PropertyOrder(40)]
		[LocalizedCategory(typeof(Resources), nameof(Resources.Common))]
		[DataMember] public string Country
		{
			get => this._country;
			set
			{
				if (this._country == value)
					return;

				this._country = value;
				this.OnPropertyChanged(nameof(this.Country));
			}
		}

		/// <summary>
		/// Persisted form of the time zone; it is hidden from the grid, which edits TimeZoneInfo
		/// instead.
		/// </summary>
		[Column]
		[Browsable(false)]
		[DataMember] public string TimeZone
		{
			get => this._timeZone;
			set
			{
				if (this._timeZone == value)
					return;

				this._timeZone = value;
				// Setting the id resolves the zone at once, so an unknown id throws here; neither
				// property raises PropertyChanged on this path.
				this._timeZoneInfo = value == null ? null : TimeZoneInfo.FindSystemTimeZoneById(this.TimeZone);
			}
		}

		[LocalizedDisplayName(typeof(Resources), nameof(TimeZone))]
		[PropertyOrder(50)]
		[LocalizedCategory(typeof(Resources), nameof(Resources.Common))]
		public TimeZoneInfo TimeZoneInfo
		{
			get => this._timeZoneInfo;
			set
			{
				if (this._timeZoneInfo == value)
					return;

				this._timeZoneInfo = value;
				// Copies the id back so the persisted column matches the zone shown in the grid.
				this._timeZone = value == null ? null : value.Id;

				this.OnPropertyChanged(nameof(this.TimeZoneInfo));
			}
		}

		/// <summary>
		/// Loaded through the association on Code, matching WorkingTime.Exchange; list order
		/// matters because GetWorkingTime takes the first match.
		/// </summary>
		[LocalizedDisplayName(typeof(Resources), nameof(WorkingTimes))]
		[Association(ThisKey = nameof(Code), OtherKey = nameof(WorkingTime.Exchange))]
		[PropertyOrder(60)]
		[LocalizedCategory(typeof(Resources), nameof(Resources.Common))]
		[DataMember]
		public List<WorkingTime> WorkingTimes
		{
			get => this._workingTimes;
			set
			{
				if (this._workingTimes == value)
					return;

				this._workingTimes = value;
				this.OnPropertyChanged(nameof(this.WorkingTimes));
			}
		}

		[LocalizedDisplayName(typeof(Resources), nameof(ConvertTradeTimeToLocal))]
		[LocalizedCategory(typeof(Resources), nameof(Resources.Common))]
		[PropertyOrder(70)]
		[Column]
		[DataMember]
		public bool ConvertTradeTimeToLocal
		{
			get => this._convertTradeTimeToLocal;
			set
			{
				if (this._convertTradeTimeToLocal == value)
					return;

				this._convertTradeTimeToLocal = value;
				this.OnPropertyChanged(nameof(this.ConvertTradeTimeToLocal));
			}
		}

		[Browsable(false)]
		public EntityType EntityType => EntityType.Exchange;

		#endregion

		#region Construct and Destruct

		public Exchange()
		{
			// Starts with one default entry, so a new exchange has a session entry to edit.
			this.WorkingTimes = new List<WorkingTime> { new WorkingTime() };
		}

		#endregion

		#region Public methods

		public bool IsWorkingTime(DateTime time, bool isUtc = true)
		{
			return this.GetWorkingTime(time, isUtc) != null;
		}

		/// <summary>
		/// Weeks here start on Sunday, and week 1 is the week that holds January 1, so a week that
		/// spans the new year gets two different numbers.
		/// </summary>
		private static readonly Calendar _calendar = new GregorianCalendar(GregorianCalendarTypes.Localized);

		public bool IsNewSession(DateTime prevTime, DateTime newTime, bool isUtc = true)
		{
			// A moment outside every session never starts one; a moment inside a session after one
			// outside always does.
			WorkingTime newWorkingTime = this.GetWorkingTime(newTime, isUtc);
			if (newWorkingTime == null)
			{
				return false;
			}

			WorkingTime prevWorkingTime = this.GetWorkingTime(prevTime, isUtc);
			if (prevWorkingTime == null)
			{
				return true;
			}

			// Compares by reference, so two equal but distinct WorkingTime objects count as
			// different sessions; the same entry counts again once its session starts anew (a week
			// later).
			return prevWorkingTime != newWorkingTime || this.GetWorkingDateTime(prevTime, isUtc).Item1 != this.GetWorkingDateTime(newTime, isUtc).Item1;
		}

		public bool IsNewWeek(DateTime prevTime, DateTime newTime, bool isUtc = true)
		{
			// For these codes the week test ignores sessions and compares raw calendar weeks that
			// start on Monday.
			if (
				this.Code == "CME" ||
				this.Code == "NYBO" ||
				this.Code == "IPE")
			{
				return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(
					prevTime,
					CalendarWeekRule.FirstDay,
					DayOfWeek.Monday) !=
					   CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(
						newTime,
						CalendarWeekRule.FirstDay,
						DayOfWeek.Monday);
			}

			// Both moments are converted to exchange-local time once, then looked up as local
			// times.
			var prevLocal = isUtc ? this.ToLocalTime(prevTime) : prevTime;
			var newLocal = isUtc ? this.ToLocalTime(newTime) : newTime;

			var curNyboSession = this.GetWorkingDateTime(newLocal, false);
			var prevNyboSession = this.GetWorkingDateTime(prevLocal, false);
			// If either moment lies outside a session, the test falls back to comparing the
			// Sunday-based weeks of the moments as given.
			if (curNyboSession == null || prevNyboSession == null)
			{
				var prevWeek = _calendar.GetWeekOfYear(prevTime, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
				var newWeek = _calendar.GetWeekOfYear(newTime, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
				return prevWeek != newWeek;
			}

			// Otherwise each moment is placed in the week its session started. For example, with a
			// session from Sunday 18:00 to Friday 17:00, moments on Monday and Thursday share the
			// Sunday start and so the same week.
			var prevWeek2 = _calendar.GetWeekOfYear(
				prevNyboSession.Item1, 
				CalendarWeekRule.FirstDay, 
				DayOfWeek.Sunday);
			var newWeek2 = _calendar.GetWeekOfYear(
				curNyboSession.Item1,
				CalendarWeekRule.FirstDay,
				DayOfWeek.Sunday);
			return prevWeek2 != newWeek2;
		}

		public bool IsNewMonth(DateTime prevTime, DateTime newTime, bool isUtc = true)
		{
			// For these codes only the calendar month of the raw times is compared.
			if (
				this.Code == "CME" ||
				this.Code == "NYBO" ||
				this.Code == "IPE")
			{
				return prevTime.Month != newTime.Month;
			}

			var prevNyboSession = this.GetWorkingDateTime(prevTime, isUtc);
			var curNyboSession = this.GetWorkingDateTime(newTime, isUtc);

			if (prevNyboSession == null || curNyboSession == null)
			{
				return prevTime.Month != newTime.Month;
			}
			
			// Months follow the session end date, so a session that starts late in one month and
			// ends in the next counts as the later month for every moment inside it.
			return prevNyboSession.Item2.Month != curNyboSession.Item2.Month;
		}

		public WorkingTime GetWorkingTime(DateTime time, bool isUtc = true)
		{
			var localTime = isUtc ? this.ToLocalTime(time) : time;
			// The first entry in list order that covers the local time wins; the result is null
			// when no entry does.
			return this.WorkingTimes.FirstOrDefault(t => t.IsWorkingTime(localTime));
		}

		public Tuple<DateTime, DateTime> GetWorkingDateTime(DateTime time, bool isUtc = true)
		{
			var localTime = isUtc ? this.ToLocalTime(time) : time;
			// The time is already local here, so isUtc false stops a second conversion.
			var workingTime = this.GetWorkingTime(localTime, false);
			if (workingTime == null)
				return null;

			// Steps back from the given day to the session's start weekday. For example, a
			// Wednesday moment with StartDay Monday goes back 3−1 = 2 days to Monday at StartTime,
			// and with EndDay Friday the end goes forward 5−3 = 2 days to Friday at EndTime.
			var start = localTime.Date
				.AddDays(-(int)(localTime.DayOfWeek - workingTime.StartDay))
				.Add(workingTime.StartTime);

			var end = localTime.Date
				.AddDays((int)(workingTime.EndDay - localTime.DayOfWeek))
				.Add(workingTime.EndTime);

			return new Tuple<DateTime, DateTime>(start, end);

		}

		public DateTime ToLocalTime(DateTime time)
		{
			// The zone is resolved from the stored id on first use when only the id is set; if
			// both the zone and the id are null, the lookup throws.
			return TimeZoneInfo.ConvertTimeFromUtc(time, this._timeZoneInfo ?? (this._timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(this.TimeZone)));
		}

		public DateTime ToUtcTime(DateTime time)
		{
			return TimeZoneInfo.ConvertTimeToUtc(time, this._timeZoneInfo ?? (this._timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(this.TimeZone)));
		}

		/// <summary>
		/// The copy gets a new list holding each entry's own Clone, and setting TimeZoneInfo also
		/// copies the id through its setter.
		/// </summary>
		public Exchange Clone()
		{
			var clone = new Exchange
			{
				Code = this.Code,
				ExchangeCode = this.ExchangeCode,
				Name = this.Name,
				Country = this.Country,
				TimeZoneInfo = this.TimeZoneInfo,
				WorkingTimes = this.WorkingTimes.Select(time => time.Clone()).ToList(),
				ConvertTradeTimeToLocal = this.ConvertTradeTimeToLocal,
			};

			return clone;
		}

		public override string ToString()
		{
			return this.Name;
		}

		#endregion

		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
