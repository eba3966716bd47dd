using OfficeOpenXml;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RFIDForm.Tests
{
    public class MainFormTests
    {
        /// <summary>Runs the window's messages until the status line says what is awaited.</summary>
        private static void AwaitStatus(Form form, string status)
        {
            var label = Stands.Find<Label>(form, "labelStatus");
            var watch = Stopwatch.StartNew();
            // Pumps the message queue every 20 ms so the form can process pending messages while
            // the test waits. After 15 s the loop stops, and the assert reports the last status
            // shown.
            while (!label.Text.StartsWith(status) && watch.ElapsedMilliseconds < 15000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.StartsWith(status, label.Text);
        }

        [Fact]
        public void OperatorWritesAndReadsAModule()
        {
            // Called first so the log is written into a new, empty temporary folder.
            var excel = Stands.Desktop();
            Stands.Use("ZL3");
            var expected = Stands.Module("JS2612030004");
            using (var form = new MainForm())
            {
                form.Show();
                AwaitStatus(form, "设备已连接。");

                Stands.Find<TextBox>(form, "textBoxBarcode").Text = expected[0];
                Stands.Find<Button>(form, "buttonWrite").PerformClick();
                AwaitStatus(form, "已写入。");
                Assert.Contains($"report ZL3 {expected[0]} 0", Stands.MesOutput);

                var grid = Stands.Find<PropertyGrid>(form, "propertyGridModule");
                // Clearing the grid ensures the object checked comes from the read, not from the
                // earlier write.
                grid.SelectedObject = null;
                Stands.Find<Button>(form, "buttonRead").PerformClick();
                AwaitStatus(form, "已读取。");
                var shown = (ModuleObj)grid.SelectedObject;
                Assert.Equal(expected[0], shown.ModuleID);
                Assert.Equal(expected[1], shown.ProductType);
                Assert.Equal(double.Parse(expected[4]), shown.Pmax);
                Assert.Contains($"report ZL3 {expected[0]} 1", Stands.MesOutput);

                Stands.Find<TextBox>(form, "textBoxBarcode").Text = "";
                Stands.Find<Button>(form, "buttonWrite").PerformClick();
                // The empty barcode is refused before anything is written, so the log keeps a
                // single data row.
                AwaitStatus(form, "没有指定条码。");
                form.Close();
            }

            using (var package = new ExcelPackage(new FileInfo(excel)))
            {
                var sheet = package.Workbook.Worksheets["Sheet1"];
                // Two rows: the header and the one successful write, whose barcode sits in column
                // 14.
                Assert.Equal(2, sheet.Dimension.End.Row);
                Assert.Equal(expected[0], sheet.Cells[2, 14].Value);
            }
        }
    }
}
