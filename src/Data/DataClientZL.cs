namespace Data
{
    internal abstract partial class DataClientZL : DataClient
    {
    }
}
