/*
 * Maps the settings file onto nested plain classes. Root holds the user that picks the data
 * client, the reader type code, the server section and the customer section logged with each
 * module. Nothing here checks the values.
 */
using RFIDForm.Common.Data;

namespace Data
{
    public class ConfigModel
    {
        public class Root
        {
            /// <summary>
            /// 用户，决定使用的数据客户端。
            /// </summary>
            public string User { get; set; }

            /// <summary>
            /// RFID 设备类型，见 DeviceType。
            /// </summary>
            public int CardReaderType { get; set; }

            /// <summary>
            /// 数据服务器。
            /// </summary>
            public DataClient DataClient { get; set; }

            /// <summary>
            /// 写入日志中的客户信息。
            /// </summary>
            public CustomerConfig CustomerConfig { get; set; }
        }

        /// <summary>
        /// Inside ConfigModel this name means this nested settings class, not the DataClient base
        /// class that DataClientXS extends.
        /// </summary>
        public class DataClient
        {
            public string ServerHost { get; set; }
            public string OrgRrn { get; set; }
            public string OrgName { get; set; }
            public string Workshop { get; set; }
            public string LineNo { get; set; }
            public string RfidNo { get; set; }
        }
    }
}
