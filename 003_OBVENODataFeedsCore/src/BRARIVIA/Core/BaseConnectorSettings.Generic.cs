/*
 * Binds the connector-settings base to one concrete connector type T. Creating a connector builds
 * a new T with its parameterless constructor, and applying settings casts the connector to T
 * before calling the typed overload.
 */
using System;
using OBVENO.DataFeedsCore;
using Utils.Common;

namespace BRARIVIA.Core
{
    public abstract class BaseConnectorSettings<T> : BaseConnectorSettings where T : class, IDataFeedConnector, new()
    {
        protected override IDataFeedConnector OnCreateConnector(string dataPath)
        {
            return new T();
        }

        protected override void OnApplySettings(IDataFeedConnector connector)
        {
            // A connector of another type fails this cast and raises InvalidOperationException
            // instead of being configured.
            var concreteConnector = connector as T;
            if (concreteConnector == null)
                throw new InvalidOperationException("Connector '" + connector.GetTypeName() + "' isn't derived from '" + typeof(T).GetTypeName(false) + "'");

            OnApplySettings(concreteConnector);
        }

        protected abstract void OnApplySettings(T connector);
    }
}
