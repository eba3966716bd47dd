/*
 * Data client that delegates to the Shangyang calls: Get looks up a lot by barcode, while
 * OnWritten and OnRead report status 0 and 1 respectively for the tag.
 */
using Apewer;
using System;

namespace Data
{
    internal class DataClientZL3 : DataClientZL
    {
        public override ModuleObj Get(string sn)
        {
            if (sn.IsEmpty()) throw new ArgumentNullException(nameof(sn), "没有指定条码。");
            return Shangyang.GetLotEDPByLotID(sn);
        }

        public override void OnWritten(ModuleObj tag)
        {
            Shangyang.RFIDUploadResult(tag, 0);
        }

        public override void OnRead(ModuleObj tag)
        {
            Shangyang.RFIDUploadResult(tag, 1);
        }
    }
}
