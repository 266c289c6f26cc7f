/*
 * Contract for objects that read and write themselves with the custom binary reader and writer.
 */
namespace Daldevel.Rpc.Serialization
{
    interface ISerializable
    {
        void Deserialize(CustomBinaryReader reader);
        void Serialize(CustomBinaryWriter writer);
    }
}
