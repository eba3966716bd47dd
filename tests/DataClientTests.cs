using Data;
using System;
using System.Globalization;
using Xunit;

namespace RFIDForm.Tests
{
    public class DataClientTests
    {
        /// <summary>
        /// Invariant culture makes the file's dot decimals parse the same under any system locale.
        /// </summary>
        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// DC and ZL expect the same reports as DCSH and ZL4. A null pattern skips that report
        /// check, so XS checks neither report.
        /// </summary>
        [Theory]
        [InlineData("DCSH", "report DCSH {0} written", null)]
        [InlineData("DC", "report DCSH {0} written", null)]
        [InlineData("ZL3", "report ZL3 {0} 0", "report ZL3 {0} 1")]
        [InlineData("ZL4", "report ZL4 {0} 1", null)]
        [InlineData("ZL", "report ZL4 {0} 1", null)]
        [InlineData("XS", null, null)]
        public void GetGivesTheDataFilesModuleAndTheReportsReachTheMes(string user, string written, string read)
        {
            Stands.Use(user);
            var client = DataClient.GetInstance();
            // Fields by index: 0 barcode, 1 product type, 2 date, 3 identity, 4 to 9 Pmax, Voc,
            // Isc, Vpm, Ipm and FF.
            var expected = Stands.Module("JS2612010002");

            var module = client.Get(expected[0]);
            Assert.Equal(expected[0], module.ModuleID);
            Assert.Equal(expected[1], module.ProductType);
            // Compared to six decimal places rather than exactly.
            Assert.Equal(Number(expected[4]), module.Pmax, 6);
            Assert.Equal(Number(expected[5]), module.Voc, 6);
            Assert.Equal(Number(expected[6]), module.Isc, 6);
            Assert.Equal(Number(expected[7]), module.Vpm, 6);
            Assert.Equal(Number(expected[8]), module.Ipm, 6);
            Assert.Equal(Number(expected[9]), module.FF, 6);
            // Only DCSH and XS are expected to fill both dates from the single date column.
            if (user == "DCSH" || user == "XS")
            {
                Assert.Equal(DateTime.Parse(expected[2], CultureInfo.InvariantCulture), module.ModuleDate);
                Assert.Equal(DateTime.Parse(expected[2], CultureInfo.InvariantCulture), module.CellDate);
            }
            if (user == "ZL4" || user == "ZL" || user == "XS") Assert.Equal(expected[3], module.Identity);

            client.OnWritten(module);
            if (written != null) Assert.Contains(string.Format(written, expected[0]), Stands.MesOutput);
            client.OnRead(module);
            if (read != null) Assert.Contains(string.Format(read, expected[0]), Stands.MesOutput);
        }

        [Theory]
        [InlineData("DCSH", "JS0000000000", "RESULTCODE = 404 | RESULTMESSAGE = PVM.LOTIVDATA: 组件【JS0000000000】不存在。")]
        [InlineData("ZL3", "JS0000000000", "服务器的返回中没有 <LOTEDP> 节点。")]
        [InlineData("ZL3", "", "没有指定条码。")]
        [InlineData("ZL4", "JS0000000000", "条码【JS0000000000】不存在。")]
        [InlineData("ZL4", " JS2612010002", "查询的条码【 JS2612010002】与服务器返回的条码【JS2612010002】不一致。")]
        [InlineData("ZL4", "", "没有指定条码。")]
        [InlineData("XS", "JS0000000000", "组件【JS0000000000】不存在。")]
        [InlineData("XS", "", "没有指定条码。")]
        public void WhatTheClientsCheckForIsReported(string user, string sn, string message)
        {
            Stands.Use(user);
            var ex = Assert.ThrowsAny<Exception>(() => DataClient.GetInstance().Get(sn));
            // Only the start of the message is compared, so a client may append detail.
            Assert.StartsWith(message, ex.Message);
        }

        [Fact]
        public void UnknownUserHasNoClient()
        {
            Stands.Use("AB");
            // A user code with no client gives null rather than throwing.
            Assert.Null(DataClient.GetInstance());
        }
    }
}
