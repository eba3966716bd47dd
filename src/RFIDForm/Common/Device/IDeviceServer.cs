/*
 * Contract for an RFID reader: set host and power, connect, discover tags through a callback, and
 * read or write raw tag bytes.
 */
using System;
using System.Collections.Generic;

namespace RFIDForm.Common.Device
{
    public interface IDeviceServer
    {
        void SetHost(string host);
        void SetPower(int power);
        void Connect();
        void Disconnect();
        void StartDiscovery(Action<List<TagDiscovery>> action);
        void StopDiscovery();
        byte[] ReadTag();
        void WriteTag(byte[] data);
    }
}
