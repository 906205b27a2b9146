/*
 * Exposes one parameterless event signalling that properties changed, without naming which ones.
 */
using System;

namespace Utils.Common
{
    public interface INotifyPropertiesChanged
    {
        event Action PropertiesChanged;
    }
}
