/*
 * Tests Config against the config.json beside the test binary. One test loads, changes, saves and
 * reloads the settings; the other deletes the file to see loading fail. Both restore the original
 * text in finally, so later tests find the file as shipped.
 */
using Data;
using System;
using System.IO;
using Xunit;

namespace RFIDForm.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SaveWritesLowerCamelKeysThatLoadReadsBack()
        {
            var original = File.ReadAllText(Stands.ConfigFile);
            try
            {
                // These asserts rely on the shipped file holding user DCSH, device type 1 and
                // RfidNo RFID01.
                var root = Config.Load(true);
                Assert.Equal("DCSH", root.User);
                Assert.Equal(1, Config.DeviceType);
                Assert.Equal("RFID01", Config.DataClient.RfidNo);

                root.User = "ZL3";
                root.CustomerConfig.ISO9001 = "ISO 9001:2015";
                // Save writes the root returned by the last Load. The raw text is then searched
                // for lower camel keys with a space after the colon, and no capitalised User key.
                Config.Save();
                var text = File.ReadAllText(Stands.ConfigFile);
                Assert.Contains("\"user\": \"ZL3\"", text);
                Assert.Contains("\"serverHost\":", text);
                Assert.DoesNotContain("\"User\"", text);

                // Reloading shows that the saved keys are read back into the same properties.
                root = Config.Load(true);
                Assert.Equal("ZL3", root.User);
                Assert.Equal("ISO 9001:2015", root.CustomerConfig.ISO9001);
            }
            finally
            {
                File.WriteAllText(Stands.ConfigFile, original);
            }
        }

        [Fact]
        public void MissingFileIsReported()
        {
            var original = File.ReadAllText(Stands.ConfigFile);
            File.Delete(Stands.ConfigFile);
            try
            {
                // A missing file gives a plain Exception with this message, not a file-not-found
                // exception.
                var ex = Assert.Throws<Exception>(() => Config.Load(true));
                Assert.Equal("配置文件已丢失。", ex.Message);
            }
            finally
            {
                File.WriteAllText(Stands.ConfigFile, original);
            }
        }
    }
}
