/*
 * Contract for sending a module record, with customer configuration, somewhere.
 */
namespace RFIDForm.Common.Data
{
    public interface IUpload
    {
        void upload(ModuleObj obj, CustomerConfig config);
    }
}
