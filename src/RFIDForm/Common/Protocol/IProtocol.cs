/*
 * Converts a module record to tag bytes and back.
 */
namespace RFIDForm.Common.Protocol
{
    public interface IProtocol
    {
        byte[] Encode(ModuleObj tagData);
        ModuleObj Decode(byte[] datas);
    }
}
