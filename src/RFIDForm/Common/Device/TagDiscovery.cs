/*
 * Carries one tag EPC, which MainForm lists once per distinct value.
 */
namespace RFIDForm.Common.Device
{
    /// <summary>
    /// 寻卡发现的标签。
    /// </summary>
    public class TagDiscovery
    {
        public string Epc { get; set; }
    }
}
