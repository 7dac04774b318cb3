// Stand-in for the back-office sync web service: SOAP 1.1 (document/literal, wrapped) over
// HttpListener, namespace http://tempuri.org/, the methods the device's Sync proxy calls.
namespace Garlezo.Inspections.SyncServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;

    public class SoapHost
    {
        private const string ServiceNamespace = "http://tempuri.org/";
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly BackOffice backOffice;

        public SoapHost(BackOffice backOffice)
        {
            this.backOffice = backOffice;
        }

        public void Run(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Sync server listening on http://127.0.0.1:{port}/");

            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(state => this.Handle(context));
            }
        }

        private static XElement Parameter(XElement call, string name)
        {
            var element = call.Elements().FirstOrDefault(e => e.Name.LocalName == name);
            var nil = element?.Attributes().FirstOrDefault(a => a.Name.LocalName == "nil");
            return nil != null && nil.Value == "true" ? null : element;
        }

        private static string Text(XElement call, string name)
        {
            return Parameter(call, name)?.Value;
        }

        private static int Number(XElement call, string name)
        {
            return int.Parse(Parameter(call, name).Value);
        }

        private static byte[] Bytes(XElement call, string name)
        {
            var element = Parameter(call, name);
            return element == null ? null : Convert.FromBase64String(element.Value);
        }

        private static int[] Numbers(XElement call, string name)
        {
            var element = Parameter(call, name);
            return element == null ? new int[0] : element.Elements().Select(e => int.Parse(e.Value)).ToArray();
        }

        private static XElement Value(string name, object value)
        {
            var bytes = value as byte[];
            return new XElement(XName.Get(name, ServiceNamespace), bytes != null ? Convert.ToBase64String(bytes) : value);
        }

        private void Handle(HttpListenerContext context)
        {
            XElement body;
            try
            {
                XElement call;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    call = XDocument.Load(reader).Root.Element(XName.Get("Body", SoapNamespace)).Elements().First();
                }

                var method = call.Name.LocalName;
                if (method != "IsDatabaseProcessed" && method != "IsNewDatabasePrepared")
                {
                    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {method}");
                }

                body = new XElement(XName.Get(method + "Response", ServiceNamespace), this.Invoke(call, method));
                context.Response.StatusCode = 200;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
                body = new XElement(
                    XName.Get("Fault", SoapNamespace),
                    new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", exception.Message));
                context.Response.StatusCode = 500;
            }

            var envelope = new XDocument(new XElement(
                XName.Get("Envelope", SoapNamespace),
                new XAttribute(XNamespace.Xmlns + "soap", SoapNamespace),
                new XElement(XName.Get("Body", SoapNamespace), body)));
            var buffer = new MemoryStream();
            using (var writer = new StreamWriter(buffer, new UTF8Encoding(false)))
            {
                envelope.Save(writer, SaveOptions.DisableFormatting);
            }

            var bytes = buffer.ToArray();
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Runs one call and returns the children of its response element: the result, named
        /// METHODResult, then one element per out parameter. EndSession, StartReceive_ASync and
        /// CompileNewDatabase_Async answer with a result of 1, which a void proxy method ignores.
        /// </summary>
        private IEnumerable<XElement> Invoke(XElement call, string method)
        {
            var result = method + "Result";
            string message;
            byte[] hash;
            switch (method)
            {
                case "StartSession_Upload":
                    var upload = this.backOffice.StartSessionUpload(Text(call, "deviceId"), Text(call, "deviceName"), Bytes(call, "hash"), out message);
                    return new[] { Value(result, upload), Value("message", message) };
                case "StartSession_Download":
                    var download = this.backOffice.StartSessionDownload(Text(call, "deviceId"), Text(call, "deviceName"), out message);
                    return new[] { Value(result, download), Value("message", message) };
                case "StartReceive_ASync":
                    this.backOffice.StartReceive(Text(call, "base64Database"), Text(call, "deviceId"), Number(call, "sessionId"), Bytes(call, "hash"));
                    return new[] { Value(result, 1) };
                case "IsDatabaseProcessed":
                case "IsNewDatabasePrepared":
                    return new[] { Value(result, this.backOffice.GetSessionState(Number(call, "sessionId"))) };
                case "CompileNewDatabase_Async":
                    this.backOffice.CompileNewDatabase(Number(call, "sessionId"), Text(call, "deviceId"), Numbers(call, "blockIds"));
                    return new[] { Value(result, 1) };
                case "StartSendNewDatabase":
                    var database = this.backOffice.SendNewDatabase(Number(call, "sessionId"), out hash);
                    return new[] { Value(result, database), Value("hash", hash) };
                case "EndSession":
                    this.backOffice.EndSession(Number(call, "sessionId"));
                    return new[] { Value(result, 1) };
                case "WriteSyncError":
                    this.backOffice.WriteSyncError(Text(call, "deviceId"), Text(call, "message"));
                    return new XElement[0];
                case "GetDeviceName":
                    return new[] { Value(result, this.backOffice.GetDeviceName(Text(call, "deviceId"))) };
                default:
                    throw new InvalidOperationException($"Unknown method {method}.");
            }
        }
    }
}
