/*
 * A hierarchical store of named byte arrays: list, check, load, save and delete entries, and open
 * nested storages by name, optionally with an extension.
 */
using System.Collections.Generic;

namespace Utils.Common.Settings
{
    public interface ISettingsStorage
    {
        IEnumerable<string> GetNames();
        ISettingsStorage GetSubStorage(string name);

        ISettingsStorage GetSubStorage(string name, string extension);

        bool Exists(string name);

        byte[] Load(string name);

        void Save(string name, byte[] data);

        void Delete(string name);
    }
}
