/*
 * Pairs a rule type with a label for display, which is the type's DisplayName attribute text when
 * it has one and otherwise its bare type name.
 */
namespace OBVENO.DataFeedsCore.Commissions
{
	using System;
	using System.ComponentModel;
	using System.Linq;

	public class CommissionRuleType
	{
		private string _name;
		private Type _type;

		public CommissionRuleType(Type type)
		{
			if(type == null)
				throw new ArgumentNullException(nameof(type));

			Type = type;
			// Inherited attributes count too; for PerTradeCommissionRule the label becomes "Per
			// trade".
			var displayNameAttribute = type
				.GetCustomAttributes(true)
				.OfType<DisplayNameAttribute>()
				.FirstOrDefault();
			Name =  displayNameAttribute == null
				? Type.Name
				: displayNameAttribute.DisplayName;
		}

		public string Name 
		{
			get { return _name; }
			set { _name = value;}
		}

		public Type Type 
		{
			get { return _type; }
			set { _type = value;}
		}
	}
}
