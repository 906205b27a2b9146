/*
 * Extension helpers for trading objects: order fill amount and status, security filtering,
 * currency symbols, exchange classification, price limits for orders, time relabelling, futures
 * expiration codes, subscription flag splitting and loading the encrypted config file. Status
 * builds on Filled, and CheckPriceLimits uses IsForts to decide whether the security's price
 * bounds apply. The only shared state is the read-only month table that ToExpiration reads.
 */
namespace OBVENO.DataFeedsCore
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;

	using Utils.Common;

	public static class Extensions
	{
		/// <summary>
		/// Maps month numbers 1 to 12 to futures month code letters; ToExpiration indexes it with
		/// DateTime.Month, which always lies in that range.
		/// </summary>
		private static readonly Dictionary<int, string> _futuresMonthes = new Dictionary<int, string> { { 1, "F" }, { 2, "G" }, { 3, "H" }, { 4, "J" }, { 5, "K" }, { 6, "M" }, { 7, "N" }, { 8, "Q" }, { 9, "U" }, { 10, "V" }, { 11, "X" }, { 12, "Z" } };

		public static decimal Filled(this Order order)
		{
			// Quantity executed so far is the requested quantity minus what remains, e.g. 10
			// requested with 3 unfilled gives 7.
			return order.QuantityToFill - order.Unfilled;
		}

		public static OrderStatus Status(this Order order)
		{
			// Active orders become Placed with nothing filled and PartlyFilled with some filled,
			// while an Active order whose fill equals the full quantity stays None. Done orders
			// are Filled only when fully filled and Canceled otherwise, whether partly filled or
			// not at all. Any other state returns None.
			OrderStatus status = OrderStatus.None;
			switch (order.State)
			{
				case OrderStates.Active:
					if (Filled(order) == decimal.Zero)
					{
						status = OrderStatus.Placed;
					}
					else if (Filled(order) != order.QuantityToFill)
					{
						status = OrderStatus.PartlyFilled;
					}
					break;
				case OrderStates.Done:
					if (Filled(order) == decimal.Zero)
					{
						status = OrderStatus.Canceled;
					}
					else if (Filled(order) == order.QuantityToFill)
					{
						status = OrderStatus.Filled;
					}
					else if (Filled(order) != order.QuantityToFill)
					{
						status = OrderStatus.Canceled;
					}
					break;
			}

			return status;
		}

		/// <summary>Фильтровать финансовые инструменты.</summary>
		/// <param name="securities">Финансовые инструменты.</param>
		/// <param name="filter">Фильтр.</param>
		/// <param name="useExchange">Использовать биржу.</param>
		/// <param name="codeFullMatch">Код финансового инструмента полностью соответствует фильтру.</param>
		/// <param name="exchangeFullMatch">Код биржи финансового инструмента полностью соответствует фильтру.</param>
		/// <returns>Финансовые инструменты.</returns>
		public static IEnumerable<Security> Filter(this IEnumerable<Security> securities, SecurityFilter filter, bool useExchange = true, bool codeFullMatch = false, bool exchangeFullMatch = false)
		{
			bool Check(string left, string right, bool fullMatch)
			{
				// A null filter value or an empty instrument value passes, so a missing criterion
				// never excludes an instrument; otherwise the instrument value is lowercased to
				// match the already lowercased filter value.
				if (left != null && !right.IsNullOrEmpty())
				{
					if (fullMatch)
					{
						if (right.ToLowerInvariant() != left)
						{
							return false;
						}
					}
					else
					{
						// Substring match: filter code "si" passes instrument code "SIH5" because
						// "sih5" contains "si".
						if (!right.ToLowerInvariant().Contains(left))
						{
							return false;
						}
					}
				}

				return true;
			}

			var code = filter.Code.IsNullOrEmpty() ? null : filter.Code.ToLowerInvariant();
			// With useExchange false the exchange filter is null, so Check ignores the
			// instrument's exchange entirely.
			var exchange = useExchange && !filter.Exchange.IsNullOrEmpty() ? filter.Exchange.ToLowerInvariant() : null;

			return securities.Where(i =>
			{
				if (!Check(code, i.Code, codeFullMatch))
				{
					return false;
				}

				if (!Check(exchange, i.Exchange, exchangeFullMatch))
				{
					return false;
				}

				return true;
			}).ToArray();
		}

		public static string GetCurrencyString(this Position position)
		{
			if (position?.Portfolio == null)
			{
				return string.Empty;
			}

			// Rubles and any currency not listed yield an empty string rather than a symbol.
			switch (position.Portfolio.Currency)
			{
				case Currencies.USD:
					return "$";
				case Currencies.RUB:
					return string.Empty;
				case Currencies.EUR:
					return "€";
				case Currencies.GBP:
					return "£";
				case Currencies.JPY:
					return "¥";
				case Currencies.CHF:
					return "CHF";
				default:
					return string.Empty;
			}
		}

		public static bool IsForts(this Security security)
		{
			return security != null ? IsFortsExchange(security.Exchange) : throw new ArgumentNullException(nameof(security));
		}

		public static bool IsFortsExchange(this string exchangeCode)
		{
			// Exact, case-sensitive comparison against the listed codes, so "forts" in lower case
			// returns false.
			return exchangeCode != null ? (exchangeCode == "FORTS" || exchangeCode == "FUT" || exchangeCode == "SPBFUT" || exchangeCode == "NYMEX" || exchangeCode == "CME") : throw new ArgumentNullException(nameof(exchangeCode));
		}

		/// <summary>Проверить цену на предельные значения.</summary>
		/// <param name="order">Заявка.</param>
		/// <param name="safeSpread">Гарантийный проскальзывание для расчета стоп-заявок.</param>
		/// <exception cref="ArgumentNullException">Входной параметр пустой.</exception>
		/// <exception cref="InvalidOperationException">Невозможно определить цену для рыночной заявки.</exception>
		public static void CheckPriceLimits(this Order order, int safeSpread)
		{
			if (order == null)
			{
				throw new ArgumentNullException(nameof(order));
			}

			switch (order.Type)
			{
				case OrderTypes.Market:
				{
					// On the listed exchanges a market order is priced at the bound in the
					// direction of the trade, buying at MaxPrice and selling at MinPrice; a zero
					// bound leaves no usable price and the order is rejected. On other exchanges
					// the price is cleared to zero.
					if (order.Security.IsForts())
					{
						order.Price = order.Direction == OrderDirections.Buy ? order.Security.MaxPrice : order.Security.MinPrice;
						if (order.Price == decimal.Zero)
						{
							throw new InvalidOperationException(string.Format("Рыночные заявки для инструмента {0} невозможны. Невозможно определить цену для заявки, минимальная цена {1}, максимальная цена {2}.", order.Security, order.Security.MinPrice, order.Security.MaxPrice));
						}
					}
					else
					{
						order.Price = decimal.Zero;
					}

					break;
				}

				case OrderTypes.Stop:
				{
					// Adds safeSpread percent of the trigger price as slippage, upward for buys
					// and downward for sells, then rounds to the nearest tick with decimal's
					// default midpoint-to-even rounding. Example: buy, trigger 101, safeSpread 1,
					// tick 0.25 gives 101 + 1.01 = 102.01, which is 408.04 ticks, rounded to 408,
					// so the price is 102.00.
					order.Price = order.TriggerPrice + ((order.Direction == OrderDirections.Buy ? 1 : -1) * ((order.TriggerPrice * safeSpread) / 100));
					order.Price = Math.Round(order.Price / order.Security.TickSize, 0) * order.Security.TickSize;

					// The computed price is clamped only on the side the order moves toward: buys
					// down to MaxPrice, sells up to MinPrice.
					if (order.Security.IsForts())
					{
						if (order.Direction == OrderDirections.Buy && order.Price > order.Security.MaxPrice)
						{
							order.Price = order.Security.MaxPrice;
						}

						if (order.Direction == OrderDirections.Sell && order.Price < order.Security.MinPrice)
						{
							order.Price = order.Security.MinPrice;
						}
					}

					break;
				}

				case OrderTypes.StopLimit:
				{
					// Stop-limit orders keep their own Price and are only clamped to the bounds;
					// other order types are left unchanged.
					if (order.Security.IsForts())
					{
						if (order.Direction == OrderDirections.Buy && order.Price > order.Security.MaxPrice)
						{
							order.Price = order.Security.MaxPrice;
						}

						if (order.Direction == OrderDirections.Sell && order.Price < order.Security.MinPrice)
						{
							order.Price = order.Security.MinPrice;
						}
					}

					break;
				}
			}
		}

		/// <summary>Привести время к локальному времени.</summary>
		/// <param name="time">Время.</param>
		/// <returns>Время (час/минута/секунда/миллисекунда).</returns>
		public static DateTime CheckKind(this DateTime time)
		{
			// Relabels the kind without converting: the tick count is kept, so a UTC 12:00 becomes
			// local 12:00 with no time zone offset applied.
			return time.Kind != DateTimeKind.Local ? new DateTime(time.Ticks, DateTimeKind.Local) : time;
		}

		/// <summary>Мультипликатор стоимости пунктов цены финансового инструмента.</summary>
		/// <param name="security">Финансовый инструмент.</param>
		/// <returns>Мультипликатор стоимости пунктов цены финансового инструмента.</returns>
		public static decimal GetMoneyMultiplier(this Security security)
		{
			// Money value per price unit is TickCost divided by TickSize, e.g. a tick of 10
			// costing 6.5 gives 0.65; a zero tick size returns 1 instead of dividing by zero.
			return security == null ? throw new ArgumentNullException(nameof(security)) : security.TickSize == decimal.Zero ? decimal.One : security.TickCost / security.TickSize;
		}

		/// <summary>Получить время экспирации в виде строки.</summary>
		/// <param name="time">Время.</param>
		/// <returns>Время экспирации.</returns>
		public static string ToExpiration(this DateTime time)
		{
			var letter = _futuresMonthes[time.Month];
			// Takes the last digit of the four-digit year, so a March time in a year ending in 5
			// yields "H5"; the code repeats every ten years.
			var second = time.ToString("yyyy")[3];

			return $"{letter}{second}";
		}

		/// <summary>Получить типы подписки из типа подписки.</summary>
		/// <param name="subscriptionTypes">Тип подписки.</param>
		/// <returns>Типы подпсик.</returns>
		public static IEnumerable<SubscriptionType> GetSubscriptionTypes(this SubscriptionType subscriptionTypes)
		{
			// Treats SubscriptionType as flags: keeps each defined value whose bits are all set in
			// the input and skips the zero value, which would match any input. Combined values
			// defined in the enum are returned too when all their bits are present.
			return Enum.GetValues(subscriptionTypes.GetType()).Cast<SubscriptionType>().Where(s => (subscriptionTypes & s) == s && s != default).ToArray();
		}

		/// <summary>Прочитать конфиг файл в виде массива байт.</summary>
		/// <param name="assembly">Сборка.</param>
		/// <returns>Массив байт файла.</returns>
		public static byte[] ReadConfig(this Assembly assembly)
		{
			if (assembly == null)
			{
				throw new ArgumentNullException(nameof(assembly));
			}

			// The config must sit in the assembly's directory under a fixed name; a missing file
			// raises FileNotFoundException carrying the path.
			var path = Path.Combine(assembly.GetPath(), "DataFeeds.config");
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("Config file does not exist.", path);
			}

			// The file is stored encrypted, and its bytes are decrypted with the given password
			// and salt before being returned.
			return File.ReadAllBytes(path).Decrypt("CRYPTO_PASSWORD_PLACEHOLDER", "CRYPTO_SALT_PLACEHOLDER".ToBytes());
		}
	}
}
