/*
 * Calls a SOAP service on a host given by the caller. GetIvData asks for a module's IV data by
 * barcode, together with workshop, line and RFID device number, checks the reply's RESULT element
 * and returns a ModuleObj. UploadResult reports a tag's barcode, uuid and status for the same
 * workshop, line and device. All connection settings arrive as arguments, which DataClientZL4
 * reads from the config, and both methods log URL, request and reply.
 */
using Apewer;
using System;
using System.Xml;
using System.Linq;
using Apewer.Network;
using Apewer.Source;

namespace Data
{
    internal abstract partial class DataClientZL
    {
        public static class Yitu
        {
            public static ModuleObj GetIvData(string sn, string serverHost, string workShop, string lineNo, string rfidNo)
            {
                // 参数.
                if (sn.IsEmpty()) throw new Exception("没有指定条码。");
                if (serverHost.IsEmpty()) throw new Exception("没有指定服务器地址。");
                if (workShop.IsEmpty()) throw new Exception("没有指定车间。");
                if (lineNo.IsEmpty()) throw new Exception("没有指定线别。");
                if (rfidNo.IsEmpty()) throw new Exception("没有指定 RFID 设备号。");

                // 请求的地址、内容.
                var url = "http://" + serverHost + "/dps/services/IVDataService?wsdl";
                var request =
                    "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:web=\"http://webservice.ietu.com/\">" +
                    "<soapenv:Header/>" +
                    "<soapenv:Body>" +
                    "<web:getIvData>" +
                    $"<workShop>{workShop}</workShop>" +
                    $"<lineNo>{lineNo}</lineNo>" +
                    $"<rfidNo>{rfidNo}</rfidNo>" +
                    $"<barcode>{sn}</barcode>" +
                    "</web:getIvData>" +
                    "</soapenv:Body>" +
                    "</soapenv:Envelope>";

                // 调试日志.
                Logger.Write("DataClientZL", "Yitu", nameof(GetIvData), "URL", url);
                Logger.Write("DataClientZL", "Yitu", nameof(GetIvData), "Request Text", request);

                // 构造请求.
                var client = new HttpClient();
                client.Timeout = 5000;                     // 超时时间.
                client.Method = HttpMethod.POST;           // 请求方式.
                client.Url = url;                          // 请求地址.
                client.RequestContentType = "application/xml"; // 内容类型.
                client.RequestData = request.Bytes();      // 数据内容.

                // 发送请求.
                client.Send(false);

                // 解析响应.
                var response = client.ResponseData.Text();
                Logger.Write("DataClientZL", "Yitu", nameof(GetIvData), "Response Text", response);

                // 转为 XML 文档.
                var doc = new XmlDocument();
                doc.LoadXml(response);

                // 从文档中获取 RESULT 节点.
                var results = doc.GetElementsByTagName("RESULT");
                if (results.Count < 1) throw new Exception("服务器的返回中没有 <RESULT> 节点。");

                // 从 RESULT 节点中读取 EL 信息.
                var rslt = results[0];
                var module = new ModuleObj();
                // This service returns no dates, so both are set to the current time.
                module.CellDate = DateTime.Now;
                module.ModuleDate = module.CellDate;

                // e_MESSAGE and e_SUCC are only collected during the loop and judged after every
                // field is read.
                string errorMessage = null;
                string success = null;
                foreach (var node in rslt.ChildNodes)
                {
                    var element = node as XmlElement;
                    if (element == null) continue;

                    var value = element.InnerText.ToTrim();
                    switch (element.Name)
                    {
                        case "e_MESSAGE": errorMessage = value; break;
                        case "e_SUCC": success = value; break;
                        case "barcode": module.ModuleID = value; break;
                        case "namePlateType": module.ProductType = value; break;
                        // uuid is kept in Identity so UploadResult can send it back later.
                        case "uuid": module.Identity = value; break;
                        // Unlike the other clients, ff is multiplied by 100 unconditionally; e.g.
                        // 0.79 becomes 79.
                        case "ff": module.FF = value.Double() * 100; break;
                        case "imp": module.Ipm = value.Double(); break;
                        case "isc": module.Isc = value.Double(); break;
                        case "pmax": module.Pmax = value.Double(); break;
                        case "vmp": module.Vpm = value.Double(); break;
                        case "voc": module.Voc = value.Double(); break;
                    }
                }
                // 'S' accepts the record, 'E' throws the server's message or a default one, and
                // any other or missing value throws as invalid.
                switch (success)
                {
                    case "S": break;
                    case "E":
                        throw new Exception(errorMessage.IsEmpty() ? "查询组件信息失败。" : errorMessage);
                    default:
                        throw new Exception("服务器返回的【e_SUCC】无效。");
                }

                // The reply must name exactly the barcode that was asked for; e.g. asking for A1
                // and getting A2 throws with both values.
                if (module.ModuleID != sn) throw new Exception($"查询的条码【{sn}】与服务器返回的条码【{module.ModuleID}】不一致。");
                return module;
            }

            /// <summary>
            /// status defaults to 1, which is the value DataClientZL4's OnWritten sends.
            /// </summary>
            public static void UploadResult(ModuleObj tag, string serverHost, string workShop, string lineNo, string rfidNo, int status = 1)
            {
                // A null tag returns quietly, but missing settings throw.
                if (tag == null) return;
                if (serverHost.IsEmpty()) throw new Exception("没有指定服务器地址。");
                if (workShop.IsEmpty()) throw new Exception("没有指定车间。");
                if (lineNo.IsEmpty()) throw new Exception("没有指定线别。");
                if (rfidNo.IsEmpty()) throw new Exception("没有指定 RFID 设备号。");

                var sn = tag.ModuleID;
                // A tag without Identity sends an empty uuid element.
                var identity = tag.Identity ?? "";

                // 请求的地址、内容.
                var url = "http://" + serverHost + "/dps/services/IVDataService?wsdl";
                var request =
                    $"<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:web=\"http://webservice.ietu.com/\">" +
                    "<soapenv:Header/>" +
                    "<soapenv:Body>" +
                    "<web:uploadResult>" +
                    $"<workShop>{workShop}</workShop>" +
                    $"<lineNo>{lineNo}</lineNo>" +
                    $"<uuid>{identity}</uuid>" +
                    $"<rfidNo>{rfidNo}</rfidNo>" +
                    $"<barcode>{sn}</barcode>" +
                    $"<status>{status}</status>" +
                    $"</web:uploadResult>"+
                    "</soapenv:Body>" +
                    "</soapenv:Envelope>";

                // 调试日志.
                Logger.Write("DataClientZL", "Yitu", nameof(UploadResult), "URL", url);
                Logger.Write("DataClientZL", "Yitu", nameof(UploadResult), "Request Text", request);

                // 构造请求.
                var client = new HttpClient();
                client.Timeout = 5000;                     // 超时时间.
                client.Method = HttpMethod.POST;           // 请求方式.
                client.Url = url;                          // 请求地址.
                client.RequestContentType = "application/xml"; // 内容类型.
                client.RequestData = request.Bytes();      // 数据内容.

                var exception = client.Send(true);

                // 无法建立连接。
                if (exception != null)
                {
                    // Send failures are only logged; a reply is logged without being checked.
                    Logger.Write("DataClientZL", "Yitu", nameof(UploadResult), exception.GetType().Name, exception.Message);
                }

                // 正常响应。
                else
                {
                    var response = client.ResponseData.Text();
                    Logger.Write("DataClientZL", "Yitu", nameof(UploadResult), "Response Text", response);
                }
            }
        }
    }
}
