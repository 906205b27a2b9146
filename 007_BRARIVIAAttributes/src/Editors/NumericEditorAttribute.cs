/*
 * Configures a numeric editor for a property: its editor style, optional bounds, step and display
 * format. The bounds can be set only through constructors, so each stays null when it is not
 * given.
 */
namespace BRARIVIA.Attributes.Editors
{
	using System;

	[AttributeUsage(AttributeTargets.Property)]
	public class NumericEditorAttribute : Attribute
	{
		private readonly double? maxValue;

		private readonly double? minValue;

		/// <summary>
		/// Defaults to a spin editor that steps by 1 with no bounds; every other constructor chains
		/// here.
		/// </summary>
		public NumericEditorAttribute()
		{
			this.EditorType = NumericEditorTypes.Spin;
			this.Step = 1;
		}

		public NumericEditorAttribute(NumericEditorTypes editorType, double minValue)
			: this()
		{
			this.EditorType = editorType;
			this.minValue = minValue;
		}

		/// <summary>
		/// Chaining through the min-only constructor sets the editor type and minimum before the
		/// maximum is stored.
		/// </summary>
		public NumericEditorAttribute(NumericEditorTypes editorType, double minValue, double maxValue)
			: this(editorType, minValue)
		{
			this.maxValue = maxValue;
		}

		public NumericEditorAttribute(double minValue, double maxValue)
			: this(NumericEditorTypes.Spin, minValue, maxValue)
		{
		}

		public NumericEditorAttribute(double minValue)
			: this(NumericEditorTypes.Spin, minValue)
		{
		}

		public NumericEditorTypes EditorType { get; set; }

		public double? MinValue
		{
			get { return this.minValue; }
		}

		public double? MaxValue
		{
			get { return this.maxValue; }
		}

		public double Step { get; set; }

		public string DisplayFormat { get; set; }
	}
}
