/*
 * A class-only subclass of the base library's FeatureIdAttribute that passes the id straight
 * through.
 */
namespace BRARIVIA.Attributes
{
	using System;

	[AttributeUsage(AttributeTargets.Class)]
	public class FeatureIdAttribute : Utils.Common.Attributes.FeatureIdAttribute
	{
		public FeatureIdAttribute(string id) : base(id)
		{
		}
	}
}
