/*
 * Calls a SOAP service at ServerHost. GetLotEDPByLotID posts a lot ID, takes the first LOTEDP
 * element of the reply and copies its known child elements into a ModuleObj. RFIDUploadResult
 * posts a lot ID with a status code and only logs the outcome. Both build the envelope as a
 * string, log URL and request, and send with a timeout of 5000. DataClientZL3 uses these for Get,
 * OnWritten and OnRead.
 */
using Apewer;
using Apewer.Network;
using Apewer.Source;
using System;
using System.Xml;

namespace Data
{
    internal abstract partial class DataClientZL
    {
        public static class Shangyang
        {
            /// <summary>
            /// 数据服务器所在地址，来自配置文件.
            /// </summary>
            public static string ServerHost => Config.DataClient?.ServerHost;

            public static ModuleObj GetLotEDPByLotID(string lotID)
            {
                // 参数.
                if (lotID.IsEmpty()) throw new Exception("没有指定条码。");

                // 请求的地址、内容.
                var url = $"http://{ServerHost}/PMSService/DataService.asmx";
                var request = $"<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><GetLotEDPByLotID xmlns=\"http://www.fa-software.com\"><lotID>{lotID}</lotID></GetLotEDPByLotID></soap:Body></soap:Envelope>";

                // 调试日志.
                Logger.Write("DataClientZL", "Shangyang", nameof(GetLotEDPByLotID), "URL", url);
                Logger.Write("DataClientZL", "Shangyang", nameof(GetLotEDPByLotID), "Request Text", request);

                // 构造请求.
                var client = new HttpClient();
                client.Timeout = 5000;                     // 超时时间.
                client.Method = HttpMethod.POST;           // 请求方式.
                client.Url = url;                          // 请求地址.
                client.RequestContentType = "text/xml";     // 内容类型.
                client.RequestData = request.Bytes();      // 数据内容.

                var exception = client.Send(true);

                // 无法建立连接。
                if (exception != null)
                {
                    Logger.Write("DataClientZL", "Shangyang", nameof(GetLotEDPByLotID), exception.GetType().Name, exception.Message);
                    // Connection failures are logged first and then rethrown to the caller.
                    throw exception;
                }

                // 正常响应。
                var response = client.ResponseData.Text();
                Logger.Write("DataClientZL", "Shangyang", nameof(GetLotEDPByLotID), "Response Text", response);
                var doc = new XmlDocument();
                // LoadXml throws on a reply that is not well-formed XML.
                doc.LoadXml(response);
                // Matching by tag name searches the whole document, so the SOAP wrapper around
                // LOTEDP does not matter; only the first match is used.
                var results = doc.GetElementsByTagName("LOTEDP");
                if (results.Count < 1) throw new Exception($"服务器的返回中没有 <LOTEDP> 节点。");
                var lotEDP = results[0];
                var module = new ModuleObj();
                // The reply carries no dates, so both dates are set to the current time.
                module.CellDate = DateTime.Now;
                module.ModuleDate = module.CellDate;

                foreach (var node in lotEDP.ChildNodes)
                {
                    var element = node as XmlElement;
                    if (element == null) continue;

                    var value = element.InnerText.ToTrim();
                    // Unknown child names are ignored; Imax fills Ipm and Vmax fills Vpm.
                    switch (element.Name)
                    {
                        case "LotId": module.ModuleID = value; break;
                        case "ModuleType": module.ProductType = value; break;
                        case "FF": module.FF = value.Double(); break;
                        case "Imax": module.Ipm = value.Double(); break;
                        case "Isc": module.Isc = value.Double(); break;
                        case "Pmax": module.Pmax = value.Double(); break;
                        case "Vmax": module.Vpm = value.Double(); break;
                        case "Voc": module.Voc = value.Double(); break;
                    }
                }

                // A fractional FF such as 0.8 becomes 80.
                if (module.FF > 0 && module.FF < 1) module.FF = module.FF * 100;
                // A reply without a LotId value counts as no module found.
                if (module.ModuleID.IsEmpty()) throw new Exception("服务器的返回中没有组件信息。");
                return module;
            }

            public static void RFIDUploadResult(ModuleObj tag, int status)
            {
                // A null tag makes this call do nothing.
                if (tag == null) return;
                var sn = tag.ModuleID;

                // 请求的地址、内容.
                var url = $"http://{ServerHost}/PMSService/DataService.asmx";
                var request = $"<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><RFIDUploadResult xmlns=\"http://www.fa-software.com\"><lotID>{sn}</lotID><status>{status}</status></RFIDUploadResult></soap:Body></soap:Envelope>";

                // 调试日志.
                Logger.Write("DataClientZL", "Shangyang", nameof(RFIDUploadResult), "URL", url);
                Logger.Write("DataClientZL", "Shangyang", nameof(RFIDUploadResult), "Request Text", request);

                var client = new HttpClient();
                client.Timeout = 5000;                     // 超时时间.
                client.Method = HttpMethod.POST;           // 请求方式.
                client.Url = url;                          // 请求地址.
                client.RequestContentType = "text/xml";    // 内容类型.
                client.RequestData = request.Bytes();      // 数据内容.

                var exception = client.Send(true);

                // 无法建立连接。
                if (exception != null)
                {
                    // Send failures are logged but not thrown; a reply is logged without being
                    // checked.
                    Logger.Write("DataClientZL", "Shangyang", nameof(RFIDUploadResult), exception.GetType().Name, exception.Message);
                }

                // 正常响应。
                else
                {
                    var response = client.ResponseData.Text();
                    Logger.Write("DataClientZL", "Shangyang", nameof(RFIDUploadResult), "Response Text", response);
                }
            }
        }
    }
}
