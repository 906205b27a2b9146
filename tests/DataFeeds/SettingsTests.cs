/*
 * Defines a settings plug-in for TestConnector. The test checks that it takes its name,
 * description and logo from class attributes, creates and configures a connector, and survives a
 * JSON round trip.
 */
using System;
using System.ComponentModel;
using BRARIVIA.Core;
using OBVENO.DataFeedsCore;
using Utils.Common;
using Utils.Common.Serialization;
using Xunit;

namespace Tests.DataFeeds
{
	/// <summary>A caller's connector-settings plug-in.</summary>
	[DisplayName("Test feed")]
	[Description("Feeds from the test server")]
	[Logo("Images/test.png")]
	public sealed class TestConnectorSettings : BaseConnectorSettings<TestConnector>
	{
		public string Symbol { get; set; }

		/// <summary>
		/// Reports market data and executions as the features of this connector type.
		/// </summary>
		public override ConnectorFeatures Features => ConnectorFeatures.MarketData | ConnectorFeatures.Executions;

		/// <summary>
		/// Runs when the settings are applied to a connector, and adds Symbol to the connector's
		/// Known map with the value 1.
		/// </summary>
		protected override void OnApplySettings(TestConnector connector) => connector.Known[Symbol] = 1;
	}

	public class SettingsTests
	{
		// The plug-in names itself from its attributes, makes a configured connector and persists as JSON.
		[Fact]
		public void SettingsCreateConnectorsAndPersist()
		{
			var settings = new TestConnectorSettings { Name = "main", Symbol = "ES", IsMarketDataEnabled = false };
			Assert.Equal("Test feed", settings.Type);
			Assert.Equal("Feeds from the test server", settings.Description);
			// The logo attribute's image path ends up as a component resource path.
			Assert.EndsWith(";component/Images/test.png", settings.Logo.ToString());

			// CreateConnector passes on the data path and applies the settings, so
			// IsMarketDataEnabled = false turns the stream off and ES becomes known.
			var connector = (TestConnector)settings.CreateConnector("/tmp/feeds");
			Assert.Equal("/tmp/feeds", connector.DataPath);
			Assert.False(connector.MarketDataStreamEnabled);
			Assert.True(connector.Known.ContainsKey("ES"));

			var json = settings.Serialize(typeof(TestConnectorSettings), true);
			// The description comes from the attribute and is not written to the JSON; Type still
			// reads the same after loading.
			Assert.DoesNotContain("Feeds from", json);
			var loaded = json.Deserialize<TestConnectorSettings>(typeof(TestConnectorSettings), true);
			Assert.Equal(settings.Id, loaded.Id);
			Assert.Equal("main", loaded.Name);
			Assert.Equal("ES", loaded.Symbol);
			Assert.Equal("Test feed", loaded.Type);

			// Settings of one connector type do not apply to another.
			Assert.Throws<InvalidOperationException>(() => settings.ApplySettings(new TestAsyncConnector()));
		}
	}
}
