using System;

namespace OBVENO.Indicators
{
	/// <summary>
	/// Свойство может использоваться как параметр индикатора.
	/// </summary>
	public class ParameterAttribute : Attribute
	{

	}
}
