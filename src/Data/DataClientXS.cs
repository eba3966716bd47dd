/*
 * Fetches one module record by barcode from the configured server's module/get endpoint and turns
 * its data into a ModuleObj. An empty barcode, or any reply status other than success, throws with
 * the reply's message.
 */
using Apewer;
using System;

namespace Data
{
    internal class DataClientXS : DataClient
    {
        public override ModuleObj Get(string sn)
        {
            if (sn.IsEmpty()) throw new Exception("没有指定条码。");
            var api = new ApiClient($"http://{Config.DataClient?.ServerHost}");
            var response = api.Get("module", "get", new TextSet(false) { ["sn"] = sn });
            if (response.Status != "success") throw new Exception(response.Message);
            return response.Data.Object<ModuleObj>();
        }
    }
}
