using System.Linq;
using System.Runtime.Serialization;
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Commissions;
using Xunit;

namespace Tests.DataFeeds
{
	/// <summary>A caller's rule with state: the first Free contracts of the day cost nothing.</summary>
	[DataContract]
	public sealed class FreeContractsRule : CommissionRule
	{
		[DataMember]
		public decimal Free { get; set; }

		public decimal Used { get; private set; }

		public FreeContractsRule()
		{
			NeedSave = true;
		}

		public override decimal Process(MyTrade trade)
		{
			var charged = System.Math.Max(0, Used + trade.Volume - Free) - System.Math.Max(0, Used - Free);
			Used += trade.Volume;
			return charged;
		}

		public override void Load(string value) => Used = value == "" ? 0 : decimal.Parse(value);

		public override string Save() => Used == 0 ? "" : Used.ToString();
	}

	public class CommissionTests
	{
		private static CommissionGroupItem Item(ICommissionRule rule) => new CommissionGroupItem { Rule = rule };

		private static CommissionGroup Group() => new CommissionGroup
		{
			Rules =
			{
				Item(new PerTradeCommissionRule { Commission = 2 }),
				Item(new PerContractCommissionRule { Commission = 0.5m }),
				Item(new FreeContractsRule { Name = "free", Free = 5 }),
			}
		};

		// Per-trade and per-contract rules add up; rule state is saved on the portfolio and restored.
		[Fact]
		public void RulesChargeFillsAndKeepTheirState()
		{
			var portfolio = new Portfolio { AccountID = "A1" };
			var group = new CommissionRulesGroup(portfolio);
			group.Init(Group());

			// 2 + 10 * 0.5 + 5 contracts over the 5 free ones.
			Assert.Equal(12, group.Process(new MyTrade { Volume = 10 }));
			Assert.Equal(0, group.Process(new Order()));
			group.SaveState();

			var restored = new CommissionRulesGroup(portfolio);
			restored.Init(Group());
			Assert.Equal(2 + 0.5m + 1, restored.Process(new MyTrade { Volume = 1 }));

			// An item whose rule can't be built (missing assembly, broken settings) is logged and skipped.
			var mixed = new CommissionRulesGroup(new Portfolio { AccountID = "A2" });
			mixed.Init(new CommissionGroup
			{
				Rules =
				{
					new CommissionGroupItem { TypeName = "Nowhere.NoSuchRule,NoAssembly" },
					new CommissionGroupItem { TypeName = typeof(PerTradeCommissionRule).AssemblyQualifiedName, Settings = "{not json" },
					Item(new PerContractCommissionRule { Commission = 0.5m }),
				}
			});
			Assert.Equal(2, mixed.Process(new MyTrade { Volume = 4 }));
		}

		// A rule with nothing to keep yet saves an empty state; the next load keeps every rule.
		[Fact]
		public void EmptySavedStateKeepsTheRules()
		{
			var portfolio = new Portfolio { AccountID = "A1" };
			var group = new CommissionRulesGroup(portfolio);
			group.Init(Group());
			group.SaveState();

			var restored = new CommissionRulesGroup(portfolio);
			restored.Init(Group());
			Assert.Equal(2 + 1.5m, restored.Process(new MyTrade { Volume = 3 }));
		}
	}
}
