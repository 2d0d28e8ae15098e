// Stand-in, not part of the product: the update server and the installed-updates service,
// which cannot be had here. One small HTTP server on this machine that serves the files of a
// folder (UpdateCmds.xml, Actions.dll, payloads) and keeps the updates reported to it.
// Usage: mono UpdateServer.exe <folder> <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace ZenlaDex.Galvonix.Stubs
{
    public sealed class UpdateServer : IDisposable
    {
        private const string DATACONTRACTNS = "http://schemas.datacontract.org/2004/07/InstalledUpdatesServiceLibrary";
        private const string INSTALLEDUPDATES = "InstalledUpdates";

        private readonly string m_Folder;
        private readonly HttpListener m_Listener = new HttpListener();
        // client id -> integration id -> { Id, Name, Version }
        private readonly SortedDictionary<string, SortedDictionary<string, string[]>> m_Installed =
            new SortedDictionary<string, SortedDictionary<string, string[]>>();

        public UpdateServer(string folder, int port)
        {
            m_Folder = Path.GetFullPath(folder);
            m_Listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: UpdateServer.exe <folder> <port>");
                Environment.Exit(2);
            }
            using (UpdateServer server = new UpdateServer(args[0], Int32.Parse(args[1])))
            {
                server.Start();
                Console.WriteLine("Serving " + server.m_Folder + " on http://localhost:" + args[1] + "/");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            m_Listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            m_Listener.Close();
        }

        private void Listen()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string[] segments = request.Url.AbsolutePath.Trim('/').Split('/');
            bool isService = segments[0] == INSTALLEDUPDATES;
            Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath);
            if (isService && request.HttpMethod == "PUT" && segments.Length == 3)
            {
                Put(Uri.UnescapeDataString(segments[1]), Uri.UnescapeDataString(segments[2]), request.InputStream);
                Send(response, "application/xml", new byte[0]);
            }
            else if (isService && request.HttpMethod == "GET" && segments.Length == 1)
            {
                Send(response, "application/xml", Encoding.UTF8.GetBytes(InstalledUpdatesXml()));
            }
            else if (request.HttpMethod == "GET" && File.Exists(LocalPath(request.Url)))
            {
                Send(response, "application/octet-stream", File.ReadAllBytes(LocalPath(request.Url)));
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private string LocalPath(Uri url)
        {
            return Path.Combine(m_Folder, Uri.UnescapeDataString(url.AbsolutePath.TrimStart('/')));
        }

        private static void Send(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        private void Put(string clientId, string integrationId, Stream body)
        {
            XmlDocument document = new XmlDocument();
            document.Load(body);
            XmlNamespaceManager ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("c", DATACONTRACTNS);
            string[] update = new string[3];
            string[] members = { "Id", "Name", "Version" };
            for (int i = 0; i < members.Length; i++)
            {
                XmlNode node = document.SelectSingleNode("/c:Integration/c:" + members[i], ns);
                update[i] = node == null ? null : node.InnerText;
            }
            lock (m_Installed)
            {
                if (!m_Installed.ContainsKey(clientId))
                {
                    m_Installed[clientId] = new SortedDictionary<string, string[]>();
                }
                m_Installed[clientId][integrationId] = update;
            }
            Console.WriteLine("Installed update on " + clientId + ": Id=" + update[0] + ", Name=" + update[1] + ", Version=" + update[2]);
        }

        private string InstalledUpdatesXml()
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement(INSTALLEDUPDATES, DATACONTRACTNS);
                writer.WriteStartElement("Clients", DATACONTRACTNS);
                lock (m_Installed)
                {
                    foreach (KeyValuePair<string, SortedDictionary<string, string[]>> client in m_Installed)
                    {
                        writer.WriteStartElement("Client", DATACONTRACTNS);
                        writer.WriteElementString("Id", DATACONTRACTNS, client.Key);
                        writer.WriteStartElement("Integrations", DATACONTRACTNS);
                        foreach (string[] update in client.Value.Values)
                        {
                            writer.WriteStartElement("Integration", DATACONTRACTNS);
                            writer.WriteElementString("Id", DATACONTRACTNS, update[0]);
                            writer.WriteElementString("Name", DATACONTRACTNS, update[1]);
                            writer.WriteElementString("Version", DATACONTRACTNS, update[2]);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return sb.ToString();
        }
    }
}
