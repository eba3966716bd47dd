// Stand-in for the customers' MES servers (DCSH/DC's ESB, ZL3's Shangyang, ZL4/ZL's Yitu and XS's API):
// answers what the data clients send from modules.csv beside it, and prints one line for each report.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Mes
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine($"MES stand-in listening on 127.0.0.1:{args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port)
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "modules.csv");
            var modules = File.ReadAllLines(file).Skip(1).Select(line => line.Split(',')).ToDictionary(fields => fields[0]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    string body;
                    try
                    {
                        body = Answer(context.Request, modules);
                    }
                    catch (Exception ex)
                    {
                        context.Response.StatusCode = 500;
                        body = ex.Message;
                    }
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Report(string client, string sn, string status) => Console.WriteLine($"report {client} {sn} {status}");

        private static string Answer(HttpListenerRequest request, Dictionary<string, string[]> modules)
        {
            var text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string[] module;
            switch (request.Url.AbsolutePath)
            {
                case "/esbrest/RestService/postrequest":
                    var form = text.Split('&').Select(pair => pair.Split('=')).ToDictionary(pair => pair[0], pair => Uri.UnescapeDataString(pair[1].Replace('+', ' ')));
                    var sn = (string)JObject.Parse(form["requestMessage"])["Request"]["Body"]["varCode"];
                    if (form["messageName"] == "PVM.RFIDDATA")
                    {
                        Report("DCSH", sn, "written");
                        return JsonConvert.SerializeObject(new { Response = new { Header = new { RESULT = "SUCCESS" } } });
                    }
                    if (form["messageName"] != "PVM.LOTIVDATA" || !modules.TryGetValue(sn.Trim(), out module))
                        return JsonConvert.SerializeObject(new { Response = new { Header = new { RESULT = "FAIL", RESULTCODE = "404", RESULTMESSAGE = $"{form["messageName"]}: 组件【{sn}】不存在。" } } });
                    return JsonConvert.SerializeObject(new
                    {
                        Response = new
                        {
                            Header = new { RESULT = "SUCCESS" },
                            Body = new { SerialNo = module[0], ModuleType = module[1], ModuleManufDate = module[2], PMax = module[4], Voc = module[5], Isc = module[6], Vmp = module[7], Imp = module[8], FF = module[9] },
                        },
                    });

                case "/PMSService/DataService.asmx":
                case "/dps/services/IVDataService":
                    var doc = new XmlDocument();
                    doc.LoadXml(text);
                    string Value(string name) => doc.SelectSingleNode($"//*[local-name()='{name}']")?.InnerText;
                    var operation = doc.SelectSingleNode("//*[local-name()='Body']/*").LocalName;
                    var found = modules.TryGetValue((Value("lotID") ?? Value("barcode")).Trim(), out module);
                    string result;
                    switch (operation)
                    {
                        case "RFIDUploadResult":
                            Report("ZL3", Value("lotID"), Value("status"));
                            result = "<RFIDUploadResultResult>true</RFIDUploadResultResult>";
                            break;
                        case "uploadResult":
                            Report("ZL4", Value("barcode"), Value("status"));
                            result = "<return><RESULT><e_SUCC>S</e_SUCC></RESULT></return>";
                            break;
                        case "GetLotEDPByLotID":
                            result = !found ? "<GetLotEDPByLotIDResult/>" :
                                $"<GetLotEDPByLotIDResult><LOTEDP><LotId>{module[0]}</LotId><ModuleType>{module[1]}</ModuleType><Pmax>{module[4]}</Pmax><Voc>{module[5]}</Voc><Isc>{module[6]}</Isc><Vmax>{module[7]}</Vmax><Imax>{module[8]}</Imax><FF>{module[9]}</FF></LOTEDP></GetLotEDPByLotIDResult>";
                            break;
                        case "getIvData":
                            var ff = (double.Parse(found ? module[9] : "0", CultureInfo.InvariantCulture) / 100).ToString("R", CultureInfo.InvariantCulture);
                            result = !found ? $"<return><RESULT><e_SUCC>E</e_SUCC><e_MESSAGE>条码【{Value("barcode")}】不存在。</e_MESSAGE></RESULT></return>" :
                                $"<return><RESULT><e_SUCC>S</e_SUCC><barcode>{module[0]}</barcode><namePlateType>{module[1]}</namePlateType><uuid>{module[3]}</uuid><pmax>{module[4]}</pmax><voc>{module[5]}</voc><isc>{module[6]}</isc><vmp>{module[7]}</vmp><imp>{module[8]}</imp><ff>{ff}</ff></RESULT></return>";
                            break;
                        default:
                            throw new Exception($"未知的操作【{operation}】。");
                    }
                    return $"<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><{operation}Response>{result}</{operation}Response></soap:Body></soap:Envelope>";

                case "/module/get":
                    if (!modules.TryGetValue((request.QueryString["sn"] ?? "").Trim(), out module))
                        return JsonConvert.SerializeObject(new { status = "failure", message = $"组件【{request.QueryString["sn"]}】不存在。" });
                    var c = CultureInfo.InvariantCulture;
                    return JsonConvert.SerializeObject(new
                    {
                        status = "success",
                        data = new
                        {
                            ModuleID = module[0], ProductType = module[1], ModuleDate = DateTime.Parse(module[2], c), CellDate = DateTime.Parse(module[2], c), Identity = module[3],
                            Pmax = double.Parse(module[4], c), Voc = double.Parse(module[5], c), Isc = double.Parse(module[6], c),
                            Vpm = double.Parse(module[7], c), Ipm = double.Parse(module[8], c), FF = double.Parse(module[9], c),
                        },
                    });

                default:
                    throw new Exception($"未知的地址【{request.Url.AbsolutePath}】。");
            }
        }
    }
}
