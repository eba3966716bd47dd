/*
 * Runs DeviceManager on the in-memory reader. Each test reloads the settings, connects, and waits
 * on the Task each manager call returns. Results and errors arrive through the success and failure
 * callbacks. The tests cover a write-then-read round trip, the errors for a blank tag and an
 * unsupported reader type, the V1 protocol refusing other data, and discovery starting and
 * stopping.
 */
using Data;
using Newtonsoft.Json;
using RFIDForm.Common.Device;
using RFIDForm.Common.Device.Impl;
using RFIDForm.Common.Protocol;
using System;
using System.Text;
using System.Threading;
using Xunit;

namespace RFIDForm.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Every field is filled, including a local time with milliseconds, so the round trip shows
        /// that each one survives the tag.
        /// </summary>
        private static readonly ModuleObj module = new ModuleObj
        {
            Identity = "7f3c2a10-5b1e-4c55-9a0e-2d1f6b8e4a01", Epc = InMemoryReader.TagEpc, ModuleID = "JS2612010001",
            ProductType = "SHARK 590", Pmax = 590.12, Voc = 52.31, Isc = 14.12, Vpm = 44.05, Ipm = 13.4, FF = 79.9,
            ModuleDate = new DateTime(2026, 12, 1, 8, 15, 0, 125, DateTimeKind.Local), CellDate = new DateTime(2026, 11, 1),
            CustomerConfigId = 3, CustomerCode = "C-01",
        };

        [Fact]
        public void WrittenModuleIsReadBack()
        {
            Config.Load(true);
            var manager = DeviceManager.Instance;
            Exception error = null;
            ModuleObj read = null;
            manager.Connect(() => { }, ex => error = ex).Wait();
            manager.WriteTag(module, () => { }, ex => error = ex).Wait();
            manager.ReadTag(tag => read = tag, ex => error = ex).Wait();

            Assert.Null(error);
            // Comparing the JSON of both objects checks every serialized property at once,
            // including the date's milliseconds and offset.
            Assert.Equal(JsonConvert.SerializeObject(module), JsonConvert.SerializeObject(read));
        }

        [Fact]
        public void BlankTagAndUnsupportedReaderReachFail()
        {
            Config.Load(true);
            // A new manager is used instead of Instance so its reader starts with all-zero memory,
            // which the reader treats as a blank tag.
            var manager = new DeviceManager();
            Exception error = null;
            manager.Connect(() => { }, ex => error = ex).Wait();
            manager.ReadTag(tag => { }, ex => error = ex).Wait();
            Assert.Equal(DeviceManager.ERROR_READ_EMPTY, error.Message);

            // Load returns the settings root, so setting the reader type to 99 here changes what
            // the next Connect reads.
            Config.Load(true).CardReaderType = 99;
            new DeviceManager().Connect(() => { }, ex => error = ex).Wait();
            Assert.Equal("当前指定的设备暂不支持。", error.Message);
            // isConnected is static, so this reflects the failed connect rather than the earlier
            // one.
            Assert.False(DeviceManager.isConnected);
        }

        [Fact]
        public void DecodeRefusesWhatIsNotV1()
        {
            var protocol = new ProtocolV1Impl();
            var bytes = protocol.Encode(module);
            // Byte 1 is the version digit of the "V1" prefix; changing it to '2' must make Decode
            // refuse.
            bytes[1] = (byte)'2';
            Assert.Throws<Exception>(() => protocol.Decode(bytes));
            Assert.Throws<Exception>(() => protocol.Decode(Encoding.UTF8.GetBytes("V1|JS2612010001")));
            Assert.Throws<Exception>(() => protocol.Decode(new byte[16]));
        }

        [Fact]
        public void DiscoveryReportsTheTagUntilStopped()
        {
            Config.Load(true);
            var manager = DeviceManager.Instance;
            var reported = new ManualResetEventSlim();
            string epc = null;
            manager.Connect(() => { }, ex => { }).Wait();
            manager.StartDiscovery(tags => { epc = tags[0].Epc; reported.Set(); }, ex => { }).Wait();
            // Waits up to 5 s for the first report; the reader reports at once and then every 200
            // ms.
            Assert.True(reported.Wait(5000));
            Assert.Equal(InMemoryReader.TagEpc, epc);
            Assert.True(DeviceManager.isDiscovery);

            manager.StopDiscovery().Wait();
            Assert.False(DeviceManager.isDiscovery);
            // Sleeping past one 200 ms period lets a report already running at the stop finish
            // before the reset; after that, none may arrive within 600 ms.
            Thread.Sleep(300);
            reported.Reset();
            Assert.False(reported.Wait(600));
        }
    }
}
