/*
 * Callback given deserialization error details; ISerializer's Deserialize methods accept it as an
 * optional argument.
 */
namespace Utils.Common.Serialization
{
    public delegate void DeserializeErrorEventHandler(DeserializeErrorEventArgs args);
}
