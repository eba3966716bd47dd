/*
 * Talks to a server through a form-encoded POST whose requestMessage field carries a JSON envelope
 * holding a Header of routing fields and the caller's Body. Request sends it, checks
 * Response.Header.RESULT in the reply and either returns the Response node or throws. Get asks for
 * a module's data by barcode and maps the Body fields into a ModuleObj, and OnWritten reports a
 * written tag through the same call.
 */
using Apewer;
using Apewer.Network;
using Apewer.Source;
using Newtonsoft.Json;
using System;

namespace Data
{
    internal class DataClientDCSH : DataClient
    {
        /// <summary>
        /// 发送最简单的 HTTP-POST 请求。返回响应体的 JSON 节点。
        /// </summary>
        private Json Request(string messageName, object messageBody)
        {
            var serverHost = Config.DataClient?.ServerHost;       // 服务器地址.
            var orgRrn = Config.DataClient?.OrgRrn;               // 机构.
            var orgName = Config.DataClient?.OrgName;             // 车间.
            // The same 20 characters serve as MsgId inside the envelope and as transcationId in
            // the form, tying the two together.
            var transcationId = TextUtility.Key().Substring(0, 20); // 本次请求的 ID.

            var requestBody = new
            {
                Request = new
                {
                    Header = new
                    {
                        MessageName = messageName,
                        MsgId = transcationId,
                        Timestamp = "",
                        OriginalId = orgRrn,
                        OriginalName = orgName,
                        OwnerId = "EQP",
                        OwnerType = "ZH",
                    },
                    Body = messageBody,
                },
            };

            TextSet form = new TextSet(false);
            form["senderId"] = "PVMSender";
            form["transcationId"] = transcationId;
            form["messageName"] = messageName;
            // The envelope is serialized to a JSON string and sent as one form field, not as the
            // POST body itself.
            form["requestMessage"] = Json.From(requestBody, false, -1, false).ToString();  // 请求报文.
            form["timeOut"] = "10000";
            var url = $"http://{serverHost}/esbrest/RestService/postrequest";    // 请求的地址.
            var data = HttpClient.MergeForm(form);          // 数据需要转化为 URL 查询参数格式.

            // 发送请求.
            var req = HttpClient.Post(url, data.Bytes(), 10000, "application/x-www-form-urlencoded");       // POST 请求.
            var res = req.ResponseData.Text();              // 响应体.
            // The log line is written before the exception check, so failed requests are logged
            // too.
            Logger.Write("DataClientDCSH", $"Request", url, data, res);  // 调试日志.
            if (req.Exception != null) throw req.Exception;

            // 转化响应体.
            var json = Json.From(res);
            if (!json) throw new Exception("响应体不是 JSON 格式。");

            // 从响应体中获取节点.
            json = json.GetProperty("Response");
            if (!json) throw new Exception("响应体中没有 Response 节点。");
            var header = json.GetProperty("Header");
            if (!header) throw new Exception("响应体中没有 Header 节点。");

            // RESULT。
            var result = header["RESULT"];
            // Anything but exactly 'SUCCESS' throws: with RESULTMESSAGE present the message holds
            // RESULTCODE and RESULTMESSAGE, otherwise only the RESULT value.
            if (result != "SUCCESS")
            {
                var msg = header["RESULTMESSAGE"];
                if (msg.IsEmpty()) throw new Exception($"RESULT = {result}");
                var code = header["RESULTCODE"];
                var s = $"RESULTCODE = {code} | RESULTMESSAGE = {msg}";
                throw new Exception(s);
            }

            // 成功返回.
            return json;
        }

        public override ModuleObj Get(string sn)
        {
            var response = Request("PVM.LOTIVDATA", new
            {
                varCode = sn,
                eqpCode = "",
            });
            var body = response.GetProperty("Body");
            if (!body) throw new Exception("响应体中没有 Body 节点。");

            var date = ClockUtility.Parse(body["ModuleManufDate"]);
            // An unparsable manufacture date rejects the whole record.
            if (date == null) throw new Exception($"日期【{body["ModuleManufDate"]}】无效。");

            var module = new ModuleObj();
            module.ModuleID = body["SerialNo"];
            module.ProductType = body["ModuleType"];
            module.ModuleDate = date.Value;
            // The single manufacture date fills both ModuleDate and CellDate.
            module.CellDate = date.Value;
            module.FF = body["FF"].Double();

            module.Vpm = body["Vmp"].Double();
            module.Ipm = body["Imp"].Double();
            module.Voc = body["Voc"].Double();
            module.Isc = body["Isc"].Double();
            module.Pmax = body["PMax"].Double();
            // An FF given as a fraction is scaled to percent; e.g. 0.78 becomes 78, while 78 or 0
            // stay unchanged.
            if (module.FF > 0 && module.FF < 1) module.FF *= 100;
            return module;
        }

        public override void OnWritten(ModuleObj tag)
        {
            // Only RESULT in the reply is checked; any failure reaches the caller as an exception.
            Request("PVM.RFIDDATA", new
            {
                varCode = tag.ModuleID,
                eqpCode = "",
            });
        }
    }
}
