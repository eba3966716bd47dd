/*
 * Appends one row to a daily Excel log on the desktop each time a module record is uploaded. Each
 * row combines the per-module values from the ModuleObj with the per-customer values from the
 * CustomerConfig. If the day's workbook does not exist yet, a header row is written first. The
 * package is saved before it is disposed, so each call persists its row on its own.
 */
using System;
using System.IO;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace RFIDForm.Common.Data.Impl
{
    class UploadExcel:IUpload
    {
        public void upload(ModuleObj obj, CustomerConfig config)
        {
            // The file name carries only the current day, so every upload on the same day appends
            // to one workbook and the next day starts a new one.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)+"\\"+ "RfidWriteLog_" + DateTime.Now.ToString("yyyyMMdd") + ".xlsx";
            // Existence is checked up front because ExcelPackage opens a missing path as an empty
            // workbook, and this flag decides whether the sheet and headers must be created.
            bool isNewFile = !System.IO.File.Exists(path);
            FileInfo newFile = new FileInfo(path);
            using (ExcelPackage package = new ExcelPackage(newFile))
            {
                ExcelWorksheet worksheet;
                // The 19 header columns set here must stay in the same order as the value columns
                // written below.
                if (isNewFile)
                {
                     worksheet = package.Workbook.Worksheets.Add("Sheet1");
                    worksheet.Cells[1, 1].Value = "组件厂商";
                    worksheet.Cells[1, 2].Value = "组件产地";
                    worksheet.Cells[1, 3].Value = "组件生产日期";
                    worksheet.Cells[1, 4].Value = "电池厂商";
                    worksheet.Cells[1, 5].Value = "电池产地";
                    worksheet.Cells[1, 6].Value = "电池生产日期";
                    worksheet.Cells[1, 7].Value = "Pmax";
                    worksheet.Cells[1, 8].Value = "Voc";
                    worksheet.Cells[1, 9].Value = "Isc";
                    worksheet.Cells[1, 10].Value = "Imp";
                    worksheet.Cells[1, 11].Value = "Vpm";
                    worksheet.Cells[1, 12].Value = "FF";
                    worksheet.Cells[1, 13].Value = "产品类型";
                    worksheet.Cells[1, 14].Value = "组件序列号";

                    worksheet.Cells[1, 15].Value = "IEC证书日期";
                    worksheet.Cells[1, 16].Value = "证书颁发者";
                    worksheet.Cells[1, 17].Value = "ISO9001";
                    worksheet.Cells[1, 18].Value = "BIS";
                    worksheet.Cells[1, 19].Value = "烧录时间";
                }
                else
                {
                    // An existing log is expected to contain a sheet named "Sheet1", as created by
                    // the branch above.
                    worksheet = package.Workbook.Worksheets["Sheet1"];
                }
                
                // For a new file the header fills row 1, so End.Row is 1 and the data goes into
                // row 2; otherwise the row lands after the last used row.
                var rows = worksheet.Dimension.End.Row;
                worksheet.Cells[rows + 1, 1].Value = config.ModuleManufacturer;
                worksheet.Cells[rows + 1, 2].Value = config.ModuleCountry;
                // Dates are stored as yyyy-MM-dd text rather than Excel date values.
                worksheet.Cells[rows + 1, 3].Value = obj.ModuleDate.ToString("yyyy-MM-dd");
                worksheet.Cells[rows + 1, 4].Value = config.CellManufacturer;
                worksheet.Cells[rows + 1, 5].Value = config.CellCountry;
                worksheet.Cells[rows + 1, 6].Value = obj.CellDate.ToString("yyyy-MM-dd");
                worksheet.Cells[rows + 1, 7].Value = obj.Pmax;
                worksheet.Cells[rows + 1, 8].Value = obj.Voc;
                worksheet.Cells[rows + 1, 9].Value = obj.Isc;
                worksheet.Cells[rows + 1, 10].Value = obj.Ipm;
                worksheet.Cells[rows + 1, 11].Value = obj.Vpm;
                worksheet.Cells[rows + 1, 12].Value = obj.FF;
                worksheet.Cells[rows + 1, 13].Value = obj.ProductType;
                worksheet.Cells[rows + 1, 14].Value = obj.ModuleID;
                worksheet.Cells[rows + 1, 15].Value = config.IECDate;
                worksheet.Cells[rows + 1, 16].Value = config.IECProvider;
                worksheet.Cells[rows + 1, 17].Value = config.ISO9001;
                worksheet.Cells[rows + 1, 18].Value = config.BIS;
                // Records the local time at which the row is written.
                worksheet.Cells[rows + 1, 19].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                package.Save();
            }
        }
    }
}
