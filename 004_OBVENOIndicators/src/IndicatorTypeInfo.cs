/*
 * Describes an available indicator type and creates instances of it by reflection.
 */
using System;

namespace OBVENO.Indicators
{
	public class IndicatorTypeInfo
	{
		public string Name { get; set; }

		public string Description { get; set; }

		public string TypeName { get; set; }

		public Type Type { get; set; }

		public Indicator CreateIndicator()
		{
			if (Type == null)
				throw new InvalidOperationException("Не указан тип индикатора.");

			// The type needs a public parameterless constructor, and the created object must
			// derive from Indicator or the cast throws.
			return (Indicator)Activator.CreateInstance(Type);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
