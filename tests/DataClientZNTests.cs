using Data;
using System;
using Xunit;

namespace RFIDForm.Tests
{
    /// <summary>Runs against the MariaDB that stubs/start-mariadb starts with stubs/js_mes.sql.</summary>
    public class DataClientZNTests
    {
        [Fact]
        public void GetGivesTheNewestFlashTest()
        {
            Stands.Use("ZN");
            var module = DataClient.GetInstance().Get("ZN2612010001");
            Assert.Equal("ZN2612010001", module.ModuleID);
            Assert.Equal("SHARK 590", module.ProductType);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 5), module.ModuleDate);
            Assert.Equal(new DateTime(2026, 11, 1, 10, 30, 5), module.CellDate);
            // The five measured values are compared exactly as one array; FF alone is compared to
            // six decimal places.
            Assert.Equal(new[] { 591.46, 52.33, 14.13, 44.11, 13.41 }, new[] { module.Pmax, module.Voc, module.Isc, module.Vpm, module.Ipm });
            Assert.Equal(79.99, module.FF, 6);
        }

        [Theory]
        [InlineData("ZN0000000000", "条码【ZN0000000000】不存在。")]
        [InlineData("", "未输入条码。")]
        public void UnknownOrEmptyBarcodeIsReported(string sn, string message)
        {
            Stands.Use("ZN");
            var ex = Assert.ThrowsAny<Exception>(() => DataClient.GetInstance().Get(sn));
            Assert.StartsWith(message, ex.Message);
        }
    }
}
