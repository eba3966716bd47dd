/*
 * Integer codes for the supported reader models, matched against Root.CardReaderType. The seven
 * values 1 to 7 are all distinct.
 */
namespace RFIDForm.Common.Device
{
    /// <summary>
    /// RFID 设备类型，对应配置文件的 cardReaderType。
    /// </summary>
    public static class DeviceType
    {
        public const int CP210x = 1;
        public const int VI = 2;
        public const int D500 = 3;
        public const int RF = 4;
        public const int D100 = 5;
        public const int XD9105C = 6;
        public const int Q8 = 7;
    }
}
