// Stand-in for the maker's client web service (WebServiceClientOperations.asmx), which 012's
// DDSClientAliveServers asks for the WAN backup servers of its site. It serves, over HttpListener,
// the one SOAP 1.1 operation that 012 calls (GetCYDARIAServerConfigurationForClientArray5) from
// the server configurations it keeps in an XML file:
//   <sites><site cns="<CNS>"><server IPAddress="" Port="" GroupName="" ConfigurationName="" SNS="" /></site></sites>
// A CNS that the file holds no site for is answered with the SOAP fault "Not Authorized", as 012
// expects for a machine that is not authorized. The product key it is sent is not looked at.
// Run: ClientWebService.exe [prefix, default http://127.0.0.1:18752/] [file, default ClientWebService.xml];
// the client's ClientWebServiceURL setting names it (http://127.0.0.1:18752/WebServiceClientOperations.asmx).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace ClientWebService
{
	public class ClientWebServiceHost
	{
		private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string Tempuri = "http://tempuri.org/";
		private const string Operation = "GetCYDARIAServerConfigurationForClientArray5";

		private readonly HttpListener m_listener = new HttpListener();
		private readonly string m_szDataFile;

		public ClientWebServiceHost(string szPrefix, string szDataFile)
		{
			m_listener.Prefixes.Add(szPrefix);
			m_szDataFile = szDataFile;
		}

		static void Main(string[] args)
		{
			ClientWebServiceHost host = new ClientWebServiceHost((args.Length > 0) ? args[0] : "http://127.0.0.1:18752/",
				(args.Length > 1) ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClientWebService.xml"));
			host.Start();
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			m_listener.Start();
			m_listener.BeginGetContext(OnRequest, null);
		}

		public void Stop()
		{
			m_listener.Close();
		}

		private void OnRequest(IAsyncResult ar)
		{
			HttpListenerContext context;
			try
			{
				context = m_listener.EndGetContext(ar);
				m_listener.BeginGetContext(OnRequest, null);
			}
			catch (Exception)
			{
				return;
			}
			using (HttpListenerResponse response = context.Response)
			{
				MemoryStream body = new MemoryStream();
				XmlWriter writer = XmlWriter.Create(body, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
				writer.WriteStartElement("soap", "Envelope", Soap);
				writer.WriteStartElement("soap", "Body", Soap);
				try
				{
					XmlDocument request = new XmlDocument();
					request.Load(context.Request.InputStream);
					if (request.GetElementsByTagName(Operation, Tempuri).Count == 0)
					{
						throw new InvalidOperationException("Unknown operation.");
					}
					XmlElement site = FindSite(request.GetElementsByTagName("CNS", Tempuri)[0].InnerText);
					if (site == null)
					{
						throw new UnauthorizedAccessException("Not Authorized");
					}
					writer.WriteStartElement(Operation + "Response", Tempuri);
					writer.WriteStartElement(Operation + "Result", Tempuri);
					foreach (XmlElement server in site.GetElementsByTagName("server"))
					{
						writer.WriteStartElement("CYDARIAServerConfigurationForClientV2", Tempuri);
						foreach (string field in new string[] { "Port", "IPAddress", "GroupName", "ConfigurationName", "SNS" })
						{
							writer.WriteElementString(field, Tempuri, server.GetAttribute(field));
						}
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
				catch (Exception e)
				{
					response.StatusCode = 500;
					writer.WriteStartElement("soap", "Fault", Soap);
					writer.WriteElementString("faultcode", "soap:Server");
					writer.WriteElementString("faultstring", e.Message);
					writer.WriteEndElement();
				}
				writer.WriteEndDocument();
				writer.Flush();
				response.ContentType = "text/xml; charset=utf-8";
				response.ContentLength64 = body.Length;
				response.OutputStream.Write(body.ToArray(), 0, (int)body.Length);
			}
		}

		/// <summary>The site of a CNS in the data file (read at each request, so edits take effect), or null.</summary>
		private XmlElement FindSite(string szCNS)
		{
			XmlDocument sites = new XmlDocument();
			sites.Load(m_szDataFile);
			foreach (XmlElement site in sites.GetElementsByTagName("site"))
			{
				if (string.Compare(site.GetAttribute("cns"), szCNS, true) == 0)
				{
					return site;
				}
			}
			return null;
		}
	}
}
