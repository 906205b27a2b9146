namespace OBVENO.DataFeedsCore
{
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// The security routes of one TradingOptions; added routes are bound to its Id.
	/// </summary>
	public class SecurityRouteCache : IEnumerable<SecurityRoute>
	{
		private readonly TradingOptions _options;
		private readonly List<SecurityRoute> _routes = new List<SecurityRoute>();

		public SecurityRouteCache(TradingOptions options)
		{
			_options = options;
		}

		/// <summary>
		/// A copy is returned, so callers can enumerate it while other threads add or clear.
		/// </summary>
		public IEnumerable<SecurityRoute> GetRoutes()
		{
			lock (_routes)
				return _routes.ToArray();
		}

		public void Clear()
		{
			lock (_routes)
				_routes.Clear();
		}

		public void Add(IEnumerable<SecurityRoute> routes)
		{
			lock (_routes)
			{
				foreach (var route in routes)
				{
					// The route's TradingOptionsId is overwritten with the options' Id as it
					// stands at the time of the call.
					route.TradingOptionsId = _options.Id;
					_routes.Add(route);
				}
			}
		}

		public IEnumerator<SecurityRoute> GetEnumerator() => GetRoutes().GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
