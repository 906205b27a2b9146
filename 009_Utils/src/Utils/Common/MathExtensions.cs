using System;

namespace Utils.Common
{
	/// <summary>
	/// Представляет методы-расширения для математических операций.
	/// </summary>
	public static class MathExtensions
	{
		public static decimal Abs(this decimal value) { return Math.Abs(value); }
		/// <summary>
		/// int.MinValue and long.MinValue have no positive counterpart, so Math.Abs throws
		/// OverflowException for them.
		/// </summary>
		public static int Abs(this int value) { return Math.Abs(value); }
		public static long Abs(this long value) { return Math.Abs(value); }

		/// <summary>
		/// Округляет значение до указанной точности.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <param name="decimals">Точность.</param>
		/// <returns>Округленное значение.</returns>
		public static decimal RoundTo(this decimal value, int decimals) { return Math.Round(value, decimals); }

		/// <summary>
		/// Округлет до шага с избытком.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <param name="step">Шаг.</param>
		/// <returns>Округленное значение.</returns>
		public static decimal RoundUp(this decimal value, decimal step) { return Math.Ceiling(value / step) * step; }

		/// <summary>
		/// Округлет до шага с недостачей (по умолчанию).
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <param name="step">Шаг.</param>
		/// <returns>Округленное значение.</returns>
		public static decimal RoundDown(this decimal value, decimal step) { return Math.Floor(value / step) * step; }

		/// <summary>
		/// Определяет, является ли указанное число с плавающей запятой неопределенным числом или бесконечностью.
		/// </summary>
		/// <param name="value">Число с плавающей запятой.</param>
		/// <returns>Значение true, если d является неопределенным числом типа <see cref="Double.NaN"/>, каким-либо числом с плавающей запятой, обозначающим положительную бесконечность типа <see cref="Double.PositiveInfinity"/> или каким-либо числом с плавающей запятой, обозначающим отрицательную бесконечность типа <see cref="Double.NegativeInfinity"/>. Значение false, если d является допустимым и удобным для вычислений числом.</returns>
		public static bool IsNanOrInfinity(this double value)
		{
			return double.IsNaN(value) || double.IsInfinity(value);
		}

		/// <summary>
		/// Возвращает количество символов после запятой.
		/// </summary>
		/// <param name="value">Число с плавающей запятой.</param>
		/// <returns>Количество цифр.</returns>
		public static int GetDigits(this decimal value)
		{
			// The count depends on the scale the decimal carries, so trailing zeros count: 1.50m
			// gives 2. The result relies on an invariant-culture '.' separator.
			var raw = value.ToInvariantString();

			int index = raw.IndexOf('.');

			if (index < 0)
				return 0;

			return raw.Length - index - 1;
		}

		/// <summary>
		/// Нормализует число.
		/// </summary>
		/// <param name="value">Число.</param>
		/// <returns>Нормализованное число.</returns>
		public static decimal Normalize(this decimal value)
		{
			// Dividing by one with the largest scale drops trailing zeros from the scale, e.g.
			// 1.500m becomes 1.5m, without changing the numeric value.
			return value / 1.00000000000000000000000000000000m;
		}
	}
}
