// Stand-in for the seven RFID readers (hardware and vendor SDKs) that DeviceManager's switch names:
// one in-memory reader behind the seven names, with one tag in its field.
using System;
using System.Collections.Generic;
using System.Threading;

namespace RFIDForm.Common.Device.Impl
{
    public class InMemoryReader : IDeviceServer
    {
        public const string TagEpc = "E28011606000020A4B7C3D51";

        private readonly byte[] _memory = new byte[512];
        private bool _connected;
        private Timer _discovery;

        private string _host;
        private int _power;

        public void SetHost(string host) => _host = host;

        public void SetPower(int power) => _power = power;

        /// <summary>
        /// Only sets a flag: no device is contacted, and the host and power kept by SetHost and
        /// SetPower are never used, so connecting succeeds whatever they hold.
        /// </summary>
        public void Connect() => _connected = true;

        public void Disconnect()
        {
            StopDiscovery();
            _connected = false;
        }

        public void StartDiscovery(Action<List<TagDiscovery>> action)
        {
            AssureConnected();
            StopDiscovery();
            _discovery = new Timer(_ => action(new List<TagDiscovery> { new TagDiscovery { Epc = TagEpc } }), null, 0, 200);
        }

        public void StopDiscovery()
        {
            _discovery?.Dispose();
            _discovery = null;
        }

        public byte[] ReadTag()
        {
            AssureConnected();
            lock (_memory)
            {
                if (Array.TrueForAll(_memory, b => b == 0)) throw new Exception(DeviceManager.ERROR_READ_EMPTY);
                return (byte[])_memory.Clone();
            }
        }

        public void WriteTag(byte[] data)
        {
            AssureConnected();
            if (data.Length > _memory.Length) throw new Exception(DeviceManager.ERROR_WRITE);
            lock (_memory)
            {
                Array.Clear(_memory, 0, _memory.Length);
                data.CopyTo(_memory, 0);
            }
        }

        private void AssureConnected()
        {
            if (!_connected) throw new Exception(DeviceManager.ERROR_CONNECT);
        }
    }

    public class CP210x : InMemoryReader { }
    public class VIDeviceServer : InMemoryReader { }
    public class D500 : InMemoryReader { }
    public class RF : InMemoryReader { }
    public class D100 : InMemoryReader { }
    public class XD9105C : InMemoryReader { }
    public class Q8 : InMemoryReader { }
}
