/*
 * Contract for fetching a module record from a remote source by key.
 */
namespace RFIDForm.Common.Data
{
    public interface IDataSource
    {
        ModuleObj getRemoteData(string key);
    }
}
