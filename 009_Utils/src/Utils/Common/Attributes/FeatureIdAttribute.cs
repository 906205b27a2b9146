using System;

namespace Utils.Common.Attributes
{
	/// <summary>
	/// Feature id of a documented type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class FeatureIdAttribute : Attribute
	{
		public FeatureIdAttribute(string id)
		{
			Id = id;
		}

		public string Id { get; }
	}
}
