// Stand-in for the BridgeChecker management server, which commands the stations of its
// customers and can't be had here. It listens on 127.0.0.1 at the port it is given and answers
// each POST /rest/client (a station's ClientRequest) with a ClientResponse computed from the
// request and from its configuration file, read anew for every request:
//
//   <server>
//     <profile id="P100" key="K100">          a profile it knows
//       <rule>1</rule>                         policy rule codes it sends (policyInfo)
//       <adapter name="..." type="wired" category="primary" />   adapter types and categories
//       <password>...</password>               a new admin password (optional)
//       <logLines>20</logLines>                asks for that many log lines (optional)
//       <removeStation>true</removeStation>    removes the station (optional)
//     </profile>
//   </server>
//
// An unknown profile id or key gets an errormessage. Usage: ManagementServer PORT CONFIG_FILE
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace ManagementServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = "http://127.0.0.1:" + int.Parse(args[0]) + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Management server stand-in listening on " + prefix + "rest/client");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string response;
                try
                {
                    string request = new StreamReader(context.Request.InputStream, Encoding.GetEncoding(1252)).ReadToEnd();
                    response = context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/rest/client"
                        ? Answer(XDocument.Parse(request), XDocument.Load(args[1])) : null;
                    context.Response.StatusCode = response == null ? 404 : 200;
                }
                catch (Exception e)
                {
                    response = new XElement("ClientResponse", Command("errormessage", new XElement("Message", "Invalid request: " + e.Message))).ToString();
                }
                byte[] body = Encoding.GetEncoding(1252).GetBytes(response ?? "");
                context.Response.ContentType = "application/xml";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                Console.Out.Flush();
            }
        }

        /// <summary>
        /// The ClientResponse for one ClientRequest.
        /// </summary>
        public static string Answer(XDocument request, XDocument configuration)
        {
            XElement station = request.Root;
            string profileId = (string)station.Element("ProfileId");
            XElement profile = configuration.Root.Elements("profile")
                .FirstOrDefault(p => (string)p.Attribute("id") == profileId && (string)p.Attribute("key") == (string)station.Element("ProfileKey"));
            Console.WriteLine("Request from " + (string)station.Element("SystemName") + " (" + (string)station.Element("MACAddress") + ") with profile " + profileId);
            XElement response = new XElement("ClientResponse");
            if (profile == null)
            {
                response.Add(Command("errormessage", new XElement("Message", "Invalid profile id or profile key.")));
                return response.ToString();
            }
            XElement logData = station.Element("stationLogData");
            if (logData != null)
            {
                Console.WriteLine("Log lines of the station:");
                Console.WriteLine((string)logData.Element("logData"));
            }
            string uniqueId = (string)station.Element("uniqueId");
            if (string.IsNullOrEmpty(uniqueId))
            {
                uniqueId = profileId + "-" + (string)station.Element("SystemName") + "-" + (string)station.Element("DeviceId");
            }
            response.Add(Command("uniqueId", new XElement("value", uniqueId)));
            XElement adapters = new XElement("Adapters");
            foreach (XElement adapter in station.Descendants("Adapter"))
            {
                string name = (string)adapter.Element("DeviceName");
                XElement configured = profile.Elements("adapter").FirstOrDefault(a => (string)a.Attribute("name") == name);
                if (configured != null)
                {
                    adapters.Add(new XElement("Adapter", new XElement("DeviceName", name),
                        new XElement("Type", (string)configured.Attribute("type")), new XElement("Category", (string)configured.Attribute("category"))));
                }
            }
            response.Add(Command("adapterInfo", adapters));
            response.Add(Command("policyInfo", new XElement("Rules", profile.Elements("rule").Select(r => new XElement("Rule", new XElement("ruleCode", r.Value))))));
            if (profile.Element("password") != null)
            {
                response.Add(Command("password", new XElement("value", profile.Element("password").Value)));
            }
            if (profile.Element("logLines") != null)
            {
                response.Add(Command("agentLogInfo", new XElement("NumberOfLines", profile.Element("logLines").Value)));
            }
            if ((string)profile.Element("removeStation") == "true")
            {
                response.Add(Command("removeStation"));
            }
            return response.ToString();
        }

        private static XElement Command(string name, params object[] content)
        {
            return new XElement("Command", new XAttribute("name", name), content);
        }
    }
}
