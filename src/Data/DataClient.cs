/*
 * Base for the per-user data sources: Get fetches a module's data by barcode, and three hooks,
 * empty by default, let subclasses report writes, write errors and reads back to their server.
 * GetInstance picks the subclass from Config.User and returns null for an unknown value.
 */
namespace Data
{
    internal abstract class DataClient
    {
        /// <summary>
        /// 从数据库中获取 EL 数据。
        /// </summary>
        public abstract ModuleObj Get(string sn);

        public virtual void OnWritten(ModuleObj tag)
        {
            // 无需操作。
        }

        public virtual void OnWriteError(ModuleObj tag, string message)
        {
            // 无需操作。
        }

        public virtual void OnRead(ModuleObj tag)
        {
            // 无需操作。
        }

        public static DataClient GetInstance()
        {
            switch (Config.User)
            {
                // 'DC' maps to the same client as 'DCSH', and 'ZL' below to the same as 'ZL4'.
                case "DC": return new DataClientDCSH();
                case "DCSH": return new DataClientDCSH();
                case "XS": return new DataClientXS();
                case "ZL": return new DataClientZL4();
                case "ZL3": return new DataClientZL3();
                case "ZL4": return new DataClientZL4();
                case "ZN": return new DataClientZN();
                default: return null;
            }
        }
    }
}
