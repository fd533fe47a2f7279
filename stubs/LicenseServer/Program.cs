// STAND-IN for the licence server, which can't be had here. It listens on 127.0.0.1, reads the
// serial number of each SOAP Activate request and always refuses it: Result NoSuchSerial and an
// empty License. It never activates anything, and no setting makes it.
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace LicenseServer
{
    public class Program
    {
        private const string Refusal =
            "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
            "<ActivateResponse xmlns=\"http://tempuri.org/\"><ActivateResult>" +
            "<License></License><Result>NoSuchSerial</Result>" +
            "</ActivateResult></ActivateResponse></s:Body></s:Envelope>";

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8731;
            Start(port);
            Console.WriteLine("Licence server stand-in on http://127.0.0.1:{0}/ (refuses every serial)", port);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            Thread thread = new Thread(() => Serve(listener));
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            try
            {
                XmlDocument request = new XmlDocument();
                request.XmlResolver = null;
                request.Load(context.Request.InputStream);
                XmlNode activate = request.SelectSingleNode("//*[local-name()='Activate']");
                if (activate == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                XmlNode serial = activate.SelectSingleNode(".//*[local-name()='SerialNum']");
                Console.WriteLine("Activate {0}: NoSuchSerial", serial == null ? "(no serial)" : serial.InnerText);

                byte[] reply = Encoding.UTF8.GetBytes(Refusal);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = reply.Length;
                context.Response.OutputStream.Write(reply, 0, reply.Length);
            }
            catch (XmlException)
            {
                context.Response.StatusCode = 400;
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}
