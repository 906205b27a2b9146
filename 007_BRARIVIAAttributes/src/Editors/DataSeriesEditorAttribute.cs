/*
 * Marks a property or class with the kind of data series its editor should show. The kind is fixed
 * at construction and exposed read-only.
 */
namespace BRARIVIA.Attributes.Editors
{
	using System;

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
	public class DataSeriesEditorAttribute : Attribute
	{
		private readonly DataSeriesTypes dataSeriesType;

		public DataSeriesEditorAttribute(DataSeriesTypes dataSeriesType)
		{
			this.dataSeriesType = dataSeriesType;
		}

		public DataSeriesTypes DataSeriesType
		{
			get { return this.dataSeriesType; }
		}
	}
}
