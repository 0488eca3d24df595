/*
 * Defines a payload that is built from arguments and can be written to a string and read back,
 * with type hints passed to each serialize and deserialize call.
 */
namespace Framework.Interfaces.ProviderEngine
{
    using System;

    public interface IPayload
    {
        void Initialize(params object[] args);

        string SerializeToString(Type[] typeHints);

        void DeserializeFromString(string serializedPayload, Type[] typeHints);

        object[] GetParameterList();

        string Serialize(object valueToSerialize, Type[] typeHints);

        object Deserialize(string valueToDeserialize, Type typeOfObject, Type[] typeHints);
    }
}
