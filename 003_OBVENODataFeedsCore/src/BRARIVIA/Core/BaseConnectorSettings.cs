/*
 * Holds the settings shared by every data-feed connector configuration and turns them into a live
 * connector. CreateConnector asks the subclass for an instance, sets its data path, then runs
 * ApplySettings, which sets the market-data flag and then the subclass's own settings. Type,
 * description and logo are read from the concrete subclass's type at construction. JsonIgnore
 * keeps them and the computed properties out of JSON, while Id, Name and the two flags are
 * serialized.
 */
using OBVENO.DataFeedsCore;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using Utils.Common;

namespace BRARIVIA.Core
{
	public abstract class BaseConnectorSettings : IConnectorSettings
	{
		private string type;
		private readonly string description;
		private readonly Uri logo;
		private Guid id;
		private string name;
		private bool isMarketDataEnabled;
		private bool isAutoConnectEnabled;

		protected BaseConnectorSettings()
		{
			// Each new instance gets a fresh identity, and the public setter lets a stored value
			// replace it.
			Id = Guid.NewGuid();

			var type = GetType();
			Type = type.GetDisplayName();
			description = type.GetDescription();
			logo = type.GetLogoUri();

			// Defaults are market data streamed and no automatic connect.
			IsMarketDataEnabled = true;
			IsAutoConnectEnabled = false;
		}

		#region Properties

		[JsonIgnore, Browsable(false)]
		public string Type
		{
			get { return type; }
			set
			{
				type = value;
			}
		}

		[JsonIgnore, Browsable(false)]
		public string Description
		{
			get { return description; }
		}

		[JsonIgnore, Browsable(false)]
		public Uri Logo
		{
			get { return logo; }
		}

		[Browsable(false)]
		public Guid Id
		{
			get { return id; }
			set { id = value; }
		}

		[Browsable(false)]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		[Browsable(false)]
		public bool IsMarketDataEnabled
		{
			get { return isMarketDataEnabled; }
			set { isMarketDataEnabled = value; }
		}

		[Browsable(false)]
		public bool IsAutoConnectEnabled
		{
			get { return isAutoConnectEnabled; }
			set { isAutoConnectEnabled = value; }
		}

		[JsonIgnore, Browsable(false)]
		public virtual ConnectorSettingsTypes SettingsTypes
		{
			get { return ConnectorSettingsTypes.Properties; }
		}

		[JsonIgnore, Browsable(false)]
		public abstract ConnectorFeatures Features { get; }

		[JsonIgnore, Browsable(false)]
		public virtual bool IsDemo
		{
			get { return false; }
		}

		#endregion

		public IDataFeedConnector CreateConnector(string dataPath)
		{
			var connector = OnCreateConnector(dataPath);
			// This is set after OnCreateConnector, so the path is assigned even when the subclass
			// ignores its argument.
			connector.DataPath = dataPath;

			ApplySettings(connector);
			return connector;
		}

		public void ApplySettings(IDataFeedConnector connector)
		{
			if (connector == null)
				throw new ArgumentNullException("connector");

			connector.MarketDataStreamEnabled = IsMarketDataEnabled;
			OnApplySettings(connector);
		}

		protected abstract IDataFeedConnector OnCreateConnector(string dataPath);
		protected abstract void OnApplySettings(IDataFeedConnector connector);

		public override string ToString()
		{
			return Type;
		}
	}
}
