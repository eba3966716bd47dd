/*
 * Calls UploadExcel.upload twice with the same customer settings, then opens the Excel file that
 * Stands.Desktop names in a new temporary folder. It checks that the first call wrote a header row
 * and that each call appended one row.
 */
using OfficeOpenXml;
using RFIDForm.Common.Data;
using RFIDForm.Common.Data.Impl;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace RFIDForm.Tests
{
    public class UploadExcelTests
    {
        [Fact]
        public void TwoUploadsGiveTheHeaderAndTwoRows()
        {
            var path = Stands.Desktop();
            var config = new CustomerConfig
            {
                ModuleManufacturer = "JS Solar", ModuleCountry = "CN", CellManufacturer = "Cells Co", CellCountry = "VN",
                IECDate = "2026-01-15", IECProvider = "TUV", ISO9001 = "ISO 9001:2015", BIS = "R-41000001",
            };
            var first = new ModuleObj { ModuleID = "JS2612010001", ProductType = "SHARK 590", Pmax = 590.12, Voc = 52.31, Isc = 14.12, Ipm = 13.4, Vpm = 44.05, FF = 79.9, ModuleDate = new DateTime(2026, 12, 1), CellDate = new DateTime(2026, 11, 1) };
            // Most fields are left unset here, so only the barcode and write time of its row are
            // checked.
            var second = new ModuleObj { ModuleID = "JS2612010002", Pmax = 586.47 };
            new UploadExcel().upload(first, config);
            new UploadExcel().upload(second, config);

            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                var sheet = package.Workbook.Worksheets["Sheet1"];
                Assert.Equal(3, sheet.Dimension.End.Row);
                Assert.Equal("ISO9001", sheet.Cells[1, 17].Value);
                var row = Enumerable.Range(1, 18).Select(column => sheet.Cells[2, column].Value).ToArray();
                // The 18 columns in order: module manufacturer and country, module date as
                // yyyy-MM-dd text, cell manufacturer, country and date, the six measured values as
                // numbers, product type, barcode, IEC date and provider, ISO9001 and BIS.
                Assert.Equal(new object[]
                {
                    "JS Solar", "CN", "2026-12-01", "Cells Co", "VN", "2026-11-01", 590.12, 52.31, 14.12, 13.4, 44.05, 79.9,
                    "SHARK 590", "JS2612010001", "2026-01-15", "TUV", "ISO 9001:2015", "R-41000001",
                }, row);
                Assert.Equal("JS2612010002", sheet.Cells[3, 14].Value);
                // Column 19 holds the write time as text, which must parse to within a minute of
                // now.
                Assert.True(DateTime.Now - DateTime.Parse((string)sheet.Cells[3, 19].Value) < TimeSpan.FromMinutes(1));
            }
        }
    }
}
