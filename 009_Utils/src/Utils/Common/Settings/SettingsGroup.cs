/*
 * Stores and loads named settings objects by pairing a storage backend with a serializer. Save
 * serializes an item and hands the data to storage under its name, and Load reverses this, falling
 * back to a caller-supplied factory. Sub-groups wrap a child storage taken from the current one
 * and reuse this group's serializer, so a whole tree shares one serialization format. Both
 * collaborators are fixed at construction and never replaced.
 */
using System;
using System.Collections.Generic;

using Utils.Common.Serialization;

namespace Utils.Common.Settings
{
    public class SettingsGroup
    {
        private readonly ISettingsStorage storage;
        private readonly ISerializer serializer;

        /// <summary>
        /// Uses a file storage at the given path with the "xml" extension, and then the
        /// storage-only constructor's default serializer.
        /// </summary>
        public SettingsGroup(string path)
            : this(new FileSettingsStorage(path, "xml")) { }

        public SettingsGroup(string path, ISerializer serializer)
            : this(new FileSettingsStorage(path, "xml"), serializer) { }

        /// <summary>
        /// When no serializer is supplied, a JSON serializer with indented output is used.
        /// </summary>
        public SettingsGroup(ISettingsStorage storage)
            : this(storage, new NewtonsoftJsonSerializer
            {
                IndentedOutput = true
            })
        { }

        public SettingsGroup(ISettingsStorage storage, ISerializer serializer)
        {
            if (storage == null) throw new ArgumentNullException("storage");
            if (serializer == null) throw new ArgumentNullException("serializer");

            this.storage = storage;
            this.serializer = serializer;
        }

        #region Public properties

        public ISettingsStorage Storage
        {
            get { return storage; }
        }

        public ISerializer Serializer
        {
            get { return serializer; }
        }

        #endregion

        #region Public methods

        public IEnumerable<string> GetNames()
        {
            return Storage.GetNames();
        }

        public SettingsGroup GetSubGroup(string group)
        {
            if (group == null) throw new ArgumentNullException("group");

            // The child group shares this group's serializer rather than getting a new default
            // one.
            return new SettingsGroup(Storage.GetSubStorage(group), Serializer);
        }

        public SettingsGroup GetSubGroup(string group, string extension)
        {
            if (group == null) throw new ArgumentNullException("group");
            if (extension == null) throw new ArgumentNullException("extension");

            return new SettingsGroup(Storage.GetSubStorage(group, extension), Serializer);
        }

        public T Load<T>(string name, DeserializeErrorEventHandler errorHandler = null)
            where T : class, new()
        {
            return Load<T>(name, () => new T(), errorHandler);
        }

        public T Load<T>(string name, Func<T> create, DeserializeErrorEventHandler errorHandler = null)
            where T : class
        {
            if (name == null) throw new ArgumentNullException("name");
            if (create == null) throw new ArgumentNullException("create");

            // A missing name is not an error: the factory's object is returned and nothing is
            // written to storage.
            if (Storage.Exists(name) == false) return create();

            var data = Storage.Load(name);
            var result = Serializer.Deserialize<T>(data, errorHandler);
            // A null deserialization result is also replaced by create(), so the caller gets a
            // non-null result whenever create returns non-null; errorHandler is only passed
            // through to the serializer.
            if (result == null) result = create();
            return result;
        }

        public void Save<T>(string name, T item)
            where T : class
        {
            if (name == null) throw new ArgumentNullException("name");
            // Null items are rejected, so Save never hands a serialized null to storage.
            if (item == null) throw new ArgumentNullException("item");

            var data = Serializer.Serialize(item);
            Storage.Save(name, data);
        }

        public void Delete(string name)
        {
            if (name == null) throw new ArgumentNullException("name");

            Storage.Delete(name);
        }

        #endregion
    }
}
