/*
 * Plain text settings for the customer and certification fields. MainForm passes the loaded
 * section to UploadExcel with each written module, and every value, IECDate included, stays an
 * unparsed string.
 */
namespace RFIDForm.Common.Data
{
    /// <summary>
    /// 客户信息，写入 Excel 日志。
    /// </summary>
    public class CustomerConfig
    {
        public string ModuleManufacturer { get; set; }
        public string ModuleCountry { get; set; }
        public string CellManufacturer { get; set; }
        public string CellCountry { get; set; }
        public string IECDate { get; set; }
        public string IECProvider { get; set; }
        public string ISO9001 { get; set; }
        public string BIS { get; set; }
    }
}
