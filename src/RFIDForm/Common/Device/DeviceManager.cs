/*
 * Routes connect, disconnect, discovery, read and write requests to one reader implementation,
 * chosen on first use from Config.DeviceType, and runs each request on a background task. Outcomes
 * reach callers through success and fail callbacks posted to the main thread with
 * ThreadUtils.runOnMainThread. The one exception is StartDiscovery's tag callback, which is handed
 * straight to the device server. The static isConnected and isDiscovery flags hold the last result
 * of those calls. Reads are decoded with ProtocolV1Impl, while writes are encoded through
 * ProtocolManager.Instance before the bytes reach the device.
 */
using Data;
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Collections.Generic;
using RFIDForm.Common.Protocol;
using Common;
using RFIDForm.Common.Device.Impl;

namespace RFIDForm.Common.Device
{
    public class DeviceManager : Singleton<DeviceManager>
    {
        /// <summary>
        /// Cached device server, created by getDeviceServer on first use and reused after that, so
        /// a later change to Config.DeviceType does not replace it.
        /// </summary>
        private IDeviceServer mDeviceServer = null;



        public const string ERROR_INIT = "200";
        public const string ERROR_SDK_INIT = "201";
        public const string ERROR_READ = "202";
        public const string ERROR_READ_EMPTY = "203";
        public const string ERROR_WRITE = "204";
        public const string ERROR_CONNECT = "205";



        /// <summary>
        /// Builds the server only while the cache is null and returns the cached one on later
        /// calls. For example, DeviceType.D500 yields a D500 instance. An unmatched type throws,
        /// and each public method's catch turns that into a call to fail, or only a log line in
        /// StopDiscovery.
        /// </summary>
        private IDeviceServer getDeviceServer()
        {
            if (mDeviceServer == null)
            {
                switch (Config.DeviceType)
                {
                    case DeviceType.CP210x:
                        mDeviceServer = new CP210x();
                        break;
                    case DeviceType.VI:
                        mDeviceServer = new VIDeviceServer();
                        break;
                    case DeviceType.D500:
                        mDeviceServer = new D500();
                        break;
                    case DeviceType.RF:
                        mDeviceServer = new RF();
                        break;
                    case DeviceType.D100:
                        mDeviceServer = new D100();
                        break;
                    case DeviceType.XD9105C:
                        mDeviceServer = new XD9105C();
                        break;
                    case DeviceType.Q8:
                        mDeviceServer = new Q8();
                        break;
                    default:
                        throw new Exception("当前指定的设备暂不支持。");
                }
            }
            return mDeviceServer;
        }

        /// <summary>
        /// Set true only after the device server's StartDiscovery returns, and false after a stop
        /// or a failed start.
        /// </summary>
        public static bool isDiscovery = false;

        /// <summary>
        /// True only after the device server's Connect returns without throwing. Connect clears it
        /// on failure, and Disconnect clears it before disconnecting.
        /// </summary>
        public static bool isConnected = false;

        /// <summary>
        /// All exceptions are caught inside the task, so the returned Task finishes without
        /// faulting, and callers learn of errors only through fail.
        /// </summary>
        public Task Connect(Action success, Action<Exception> fail)
        {

            return Task.Factory.StartNew(() =>
            {


                try
                {
                    getDeviceServer().Connect();
                    DeviceManager.isConnected = true;
                    ThreadUtils.runOnMainThread(() =>
                    {
                        success();
                    });
                }
                catch (Exception ex)
                {
                    DeviceManager.isConnected = false;
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                    ThreadUtils.runOnMainThread(() =>
                    {
                        fail(ex);
                    });
                }
            });
        }



        public Task Disconnect(Action success, Action<Exception> fail)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    // Cleared before the device call, so the flag stays false even when Disconnect
                    // then throws and fail is invoked.
                    DeviceManager.isConnected = false;
                    getDeviceServer().Disconnect();
                    ThreadUtils.runOnMainThread(() =>
                    {
                        success();
                    });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                    ThreadUtils.runOnMainThread(() =>
                    {
                        fail(ex);
                    });
                }
            });
        }

        /// <summary>
        /// Tag batches arrive through action on whatever thread the device server uses, because it
        /// is passed through unwrapped, unlike fail.
        /// </summary>
        public Task StartDiscovery(Action<List<TagDiscovery>> action, Action<Exception> fail)
        {

            return Task.Factory.StartNew(() =>
            {

                try
                {
                    getDeviceServer().StartDiscovery(action);
                    // Reached only if StartDiscovery returned normally, so a failed start leaves
                    // the flag false through the catch below.
                    DeviceManager.isDiscovery = true;

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                    isDiscovery = false;
                    ThreadUtils.runOnMainThread(() =>
                    {
                        fail(ex);
                    });
                }
            });

        }

        /// <summary>
        /// Takes no callbacks, so errors are only written to the console. Either way isDiscovery
        /// ends false.
        /// </summary>
        public Task StopDiscovery()
        {

            return Task.Factory.StartNew(() =>
            {

                try
                {
                    getDeviceServer().StopDiscovery();
                    DeviceManager.isDiscovery = false;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                    isDiscovery = false;
                }

            });
        }


        public Task ReadTag(Action<ModuleObj> success, Action<Exception> fail)
        {

            return Task.Factory.StartNew(() =>
            {

                try
                {

                    IDeviceServer server = getDeviceServer();
                    // The raw bytes from the reader are decoded by a new ProtocolV1Impl on each
                    // read. A decode exception takes the same fail path as a read exception.
                    byte[] bytes = server.ReadTag();
                    ProtocolV1Impl p = new ProtocolV1Impl();
                    ModuleObj tag = p.Decode(bytes);
                    ThreadUtils.runOnMainThread(() =>
                    {
                        success(tag);
                    });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                    ThreadUtils.runOnMainThread(() =>
                    {
                        fail(ex);
                    });
                }
            });
        }

        public Task WriteTag(ModuleObj tagData, Action success, Action<Exception> fail)
        {


            return Task.Factory.StartNew(() =>
            {

                try
                {
                    // Encode reports through its own callbacks. The first writes the encoded bytes
                    // and then signals success, while the second forwards the encoding error to
                    // fail without logging it.
                    ProtocolManager.Instance.Encode(tagData, (bytes) =>
                    {
                        // Logged before the write, so the payload shows up on the console even
                        // when server.WriteTag throws.
                        string hex = ProtocolManager.byteToHexString(bytes);
                        Console.WriteLine($"写：{hex}");
                        IDeviceServer server = getDeviceServer();
                        server.WriteTag(bytes);

                        ThreadUtils.runOnMainThread(() =>
                        {
                            success();
                        });
                    }, (ex) =>
                    {
                        ThreadUtils.runOnMainThread(() =>
                        {
                            fail(ex);
                        });
                    });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                    ThreadUtils.runOnMainThread(() =>
                    {
                        fail(ex);
                    });
                }
            });


        }

    }
}
