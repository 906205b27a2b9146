/*
 * Builds live rule instances for one portfolio from a CommissionGroup and restores each rule's
 * saved state from Portfolio.CommissionState. It then sums the rules' commissions per order or
 * trade and writes changed state back. Until Init runs, the rule list is empty, so both Process
 * overloads return zero. The state is stored as lines of "name|state" separated by
 * Environment.NewLine, and rules are matched to their state by Name.
 */
namespace OBVENO.DataFeedsCore.Commissions
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using Utils.Common;
	using Utils.Common.Collections;
	using Utils.Common.Logging;
	using Utils.Common.Serialization;

	public class CommissionRulesGroup
	{
		private List<ICommissionRule> _rules;
		private Portfolio _portfolio;
		private CommissionGroup _commission;

		public CommissionRulesGroup(Portfolio portfolio)
		{
			if(portfolio == null)
				throw new ArgumentNullException(nameof(portfolio));

			Portfolio = portfolio;
			_rules = new List<ICommissionRule>();
		}

		public Portfolio Portfolio
		{
			get { return _portfolio; }
			private set { _portfolio = value; } 
		}

		public CommissionGroup Commission
		{
			get { return _commission;}
			private set { _commission = value;}
		}

		public void Init(CommissionGroup group)
		{
			if (group == null)
				throw new ArgumentNullException(nameof(group));

			Commission = group;

			var rules = new List<ICommissionRule>();

			// This runs outside the per-item try, so a malformed state string makes Init throw
			// before any rules are replaced.
			var portfolioCommissionState = GetPortfolioCommissionState();

			// A failure in one item is logged and only that item is skipped; the rest still load.
			foreach (var item in group.Rules)
			{
				try
				{
					var type = item.TypeName.ToType();

					if (type == null)
					{
						this.LogError("Invalid type {0} for portfolio {1}", item.TypeName, Portfolio.AccountID);
						continue;
					}

					var rule = item.Settings.Deserialize<ICommissionRule>(type);

					// Lookup is by rule name, so rules with the same name would receive the same
					// stored state.
					var value = portfolioCommissionState.TryGetValue(rule.Name);

					if (value != null)
						rule.Load(value);

					rules.Add(rule);
				}
				catch (Exception ex)
				{
					this.LogError("Init commission error: {0}".Put(item), ex);
				}
			}

		    // The list is replaced only after the loop, so Process keeps the previous rules until
		    // then and never sees a partial set.
		    _rules = rules;
		}

		public decimal Process(Order order)
		{
            // A 100-share trade with per-contract 0.5 and per-trade 1 yields 50 + 1 = 51.
            return _rules.Sum(c => c.Process(order));
		}

		public decimal Process(MyTrade trade)
		{
            return _rules.Sum(c => c.Process(trade));
		}

		public void SaveState()
		{
			// When no rule needs saving, CommissionState is left as it was.
			if (!_rules.Any(c => c.NeedSave))
				return;

			var sb = new StringBuilder();
			foreach (var rule in _rules.Where(c => c.NeedSave))
			{
				// Each line is "name|state"; a name containing '|' will not read back correctly.
				sb.AppendLine("{0}|{1}", rule.Name, rule.Save());
			}

			// The whole string is overwritten, so lines for rules that don't need saving are not
			// kept.
			Portfolio.CommissionState = sb.ToString();
		}

		private Dictionary<string, string> GetPortfolioCommissionState()
		{
			var result = new Dictionary<string, string>();

			if (string.IsNullOrWhiteSpace(Portfolio.CommissionState)) 
				return result;

			var rows = Portfolio.CommissionState.Split(new []{Environment.NewLine},StringSplitOptions.RemoveEmptyEntries);
			foreach (var row in rows)
			{
				// Split at the first '|' only, so an empty state ("name|") reads back as "".
				var ss = row.Split(new []{'|'}, 2);
				// A repeated name makes Add throw ArgumentException, and a row with no '|' has no
				// second part to index.
				result.Add(ss[0], ss[1]);
			}

			return result;
		}
	}
}
