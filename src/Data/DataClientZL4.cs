/*
 * Data client that passes the barcode together with server, workshop, line and RFID number from
 * the config to the Yitu calls; OnWritten uploads the default status for the tag and OnRead does
 * nothing.
 */
using Apewer;
using System;

namespace Data
{
    internal class DataClientZL4 : DataClientZL
    {
        public override ModuleObj Get(string sn)
        {
            if (sn.IsEmpty()) throw new ArgumentNullException(nameof(sn), "没有指定条码。");
            // A missing DataClient section yields nulls here, which Yitu rejects with its own
            // messages.
            var serverHost = Config.DataClient?.ServerHost;
            var workShop = Config.DataClient?.Workshop;
            var lineNo = Config.DataClient?.LineNo;
            var rfidNo = Config.DataClient?.RfidNo;
            return Yitu.GetIvData(sn, serverHost, workShop, lineNo, rfidNo);
        }

        public override void OnWritten(ModuleObj tag)
        {
            if (tag == null) return;
            var serverHost = Config.DataClient?.ServerHost;
            var workShop = Config.DataClient?.Workshop;
            var lineNo = Config.DataClient?.LineNo;
            var rfidNo = Config.DataClient?.RfidNo;
            Yitu.UploadResult(tag, serverHost, workShop, lineNo, rfidNo);
        }

        public override void OnRead(ModuleObj tag)
        {
            // 无需操作.
        }
    }
}
