using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using OBVENO.DataFeedsCore;
using OBVENO.DataFeedsCore.Commissions;
using OBVENO.View;
using Utils.Common;
using Utils.Common.Serialization;

namespace ViewWindow
{
	/// <summary>
	/// The host's part: it registers the lists the editors read, shows a user group in the
	/// library's property grid inside a StyledWindow, and keeps the window's layout in a file.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main()
		{
			var exchanges = new List<Exchange>
			{
				new Exchange { Code = "XNYS", Name = "New York" },
				new Exchange { Code = "XLON", Name = "London" }
			};
			ServiceProvider.Register<IEnumerable<Exchange>>(exchanges);
			ServiceProvider.Register<IEnumerable<UserRole>>(new List<UserRole> { new UserRole { Name = "Trader" } });
			ServiceProvider.Register<IEnumerable<UserGroup>>(new List<UserGroup> { new UserGroup { Name = "Default" } });
			ServiceProvider.Register(new List<CommissionRuleType>
			{
				new CommissionRuleType(typeof(PerTradeCommissionRule)),
				new CommissionRuleType(typeof(PerContractCommissionRule))
			});

			var group = new UserGroup { Name = "Desk 1", Exchanges = new List<Exchange> { exchanges[0] }, TradingOptions = new TradingOptions() };
			var window = new StyledWindow { Title = "User group", Width = 420, Height = 520, Content = new PropertyGrid { SelectedObject = group } };

			const string layoutFile = "ViewWindow.layout.json";
			if (File.Exists(layoutFile))
				window.Load(File.ReadAllText(layoutFile).Deserialize<StyledWindowSettings>());
			window.Closing += (sender, e) => File.WriteAllText(layoutFile, window.Save().Serialize());

			new Application().Run(window);
		}
	}
}
