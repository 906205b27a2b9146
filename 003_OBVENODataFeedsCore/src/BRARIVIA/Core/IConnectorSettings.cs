/*
 * Describes a connector's settings object. It holds read-only metadata, an identity and on/off
 * switches. It also builds a connector for a data path, and ApplySettings pushes its values onto
 * an existing connector.
 */
namespace BRARIVIA.Core
{
	using System;

	using OBVENO.DataFeedsCore;

	public interface IConnectorSettings
	{
		string Type { get; }

		string Description { get; }

		Uri Logo { get; }

		Guid Id { get; set; }

		string Name { get; set; }

		bool IsMarketDataEnabled { get; set; }

		bool IsAutoConnectEnabled { get; set; }

		ConnectorFeatures Features { get; }

		ConnectorSettingsTypes SettingsTypes { get; }

		/// <summary>
		/// CreateConnector returns a new connector. ApplySettings only changes one that already
		/// exists.
		/// </summary>
		IDataFeedConnector CreateConnector(string dataPath);

		void ApplySettings(IDataFeedConnector connector);

		bool IsDemo { get; }
	}
}
