/*
 * Attaches an input mask, an optional culture and a display-format flag to a property.
 */
namespace BRARIVIA.Attributes.Editors
{
	using System;

	[AttributeUsage(AttributeTargets.Property)]
	public class MaskAttribute : Attribute
	{
		public MaskAttribute()
		{
			this.MaskAsDisplayFormat = true;
			this.MaskType = MaskTypes.Numeric;
		}

		/// <summary>
		/// Chains to the parameterless constructor so that MaskAsDisplayFormat stays true, then
		/// overrides the Numeric mask type that constructor set.
		/// </summary>
		public MaskAttribute(MaskTypes type, string mask)
			: this()
		{
			this.Mask = mask;
			this.MaskType = type;
		}

		public string Culture { get; set; }

		public string Mask { get; set; }

		public bool MaskAsDisplayFormat { get; set; }

		public MaskTypes MaskType { get; set; }
	}
}
