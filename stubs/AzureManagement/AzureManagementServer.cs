// Stands in for the Azure Service Management endpoint (management.core.windows.net) and the publish-settings
// sign-in page: a local HTTP server on 127.0.0.1 that answers the app's requests from an in-memory state.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace AzureManagement
{
    /// <summary>
    /// Serves management calls from an AzureState that Start reads once from JSON; each request is
    /// routed under a lock on that state, so handlers read and change it one at a time and build
    /// their XML replies from the changed objects. Changes stay in memory and are never written
    /// back to the file. With port 0, Start probes for a free port and retries up to five times if
    /// another process takes it before the listener binds.
    /// </summary>
    public sealed class AzureManagementServer : IDisposable
    {
        static readonly XNamespace A = "http://schemas.microsoft.com/windowsazure";
        static readonly XNamespace I = "http://www.w3.org/2001/XMLSchema-instance";
        static readonly XNamespace Arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
        const string XmlType = "application/xml; charset=utf-8";

        readonly HttpListener _listener;

        public AzureState State { get; }
        public string BaseUrl { get; }
        public TextWriter Log { get; set; }

        public static string DefaultStatePath => Path.Combine(AppContext.BaseDirectory, "AzureManagementState", "state.json");

        AzureManagementServer(AzureState state, HttpListener listener, int port)
        {
            State = state;
            _listener = listener;
            BaseUrl = "http://127.0.0.1:" + port + "/";
            Task.Run(AcceptLoop);
        }

        public static AzureManagementServer Start(string stateJsonPath = null, int port = 0)
        {
            var options = new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true, PropertyNameCaseInsensitive = true };
            var state = JsonSerializer.Deserialize<AzureState>(File.ReadAllText(stateJsonPath ?? DefaultStatePath), options);
            for (var attempt = 0; ; attempt++)
            {
                var p = port != 0 ? port : FreePort();
                var listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException) when (port == 0 && attempt < 5)
                {
                    continue;
                }
                return new AzureManagementServer(state, listener, p);
            }
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Stop()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
        }

        public void Dispose() => Stop();

        async Task AcceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        sealed class Reply
        {
            public int Status = 200;
            public string Body = "";
            public string ContentType = XmlType;
            public readonly NameValueCollection Headers = new NameValueCollection();
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            Reply reply;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var segments = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                lock (State)
                    reply = Route(request.HttpMethod, segments, request.QueryString, request.Headers, body);
            }
            catch (Exception e)
            {
                reply = Error(500, "InternalError", e.Message);
            }
            Log?.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + reply.Status);
            try
            {
                response.StatusCode = reply.Status;
                if (reply.ContentType != null)
                    response.ContentType = reply.ContentType;
                response.Headers.Add(reply.Headers);
                response.Headers["x-ms-request-id"] = Guid.NewGuid().ToString("N");
                var bytes = Encoding.UTF8.GetBytes(reply.Body);
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }

        static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static T Find<T>(IEnumerable<T> items, Func<T, string> key, string name) => items.FirstOrDefault(x => Eq(key(x), name));

        Reply Route(string method, string[] s, NameValueCollection query, NameValueCollection headers, string body)
        {
            if (s.Length == 0 || s.Length == 1 && Eq(s[0], "signin"))
                return SignIn();
            if (s.Length == 2 && Eq(s[0], "PublishSettings") && Eq(s[1], "GetPublishSettings"))
                return PublishSettings();
            // Only checks that the header is present, whereas Azure also rejects version values it
            // does not support.
            if (string.IsNullOrEmpty(headers["x-ms-version"]))
                return Error(400, "MissingOrIncorrectVersionHeader", "The versioning header is not specified or was specified incorrectly.");
            // Any request whose first segment names a subscription in the state is accepted and no
            // client certificate is checked, unlike Azure, which authenticates each call with a
            // management certificate associated with that subscription.
            var sub = Find(State.Subscriptions, x => x.Id, s[0]);
            if (sub == null)
                return Error(403, "ForbiddenError", "The server failed to authenticate the request. Verify that the certificate is valid and is associated with this subscription.");
            if (s.Length == 1)
                return method == "GET" ? Xml(SubscriptionXml(sub)) : BadVerb(method);
            if (s.Length >= 3 && Eq(s[1], "services") && Eq(s[2], "hostedservices"))
                return HostedServices(method, s, query, body, sub, headers);
            if (s.Length >= 3 && Eq(s[1], "services") && Eq(s[2], "webspaces"))
                return WebSpaces(method, s, body, sub, headers);
            return Error(404, "ResourceNotFound", "The requested resource does not exist.");
        }

        Reply HostedServices(string method, string[] s, NameValueCollection query, string body, SubscriptionState sub, NameValueCollection headers)
        {
            if (s.Length == 3)
            {
                if (method != "GET")
                    return BadVerb(method);
                var reply = new Reply();
                reply.Body = Root("HostedServices", Page(sub.CloudServices, headers, reply).Select(c => ServiceXml(sub, c, false))).ToString(SaveOptions.DisableFormatting);
                return reply;
            }
            var service = Find(sub.CloudServices, c => c.Name, s[3]);
            if (service == null)
                return Error(404, "ResourceNotFound", "The hosted service '" + s[3] + "' does not exist.");
            var media = Eq(query["comp"], "media");
            if (s.Length == 4)
            {
                if (method == "GET")
                    return Xml(ServiceXml(sub, service, Eq(query["embed-detail"], "true")));
                if (method != "DELETE")
                    return BadVerb(method);
                if (service.Deployments.Count > 0 && !media)
                    return Error(409, "ConflictError", "The hosted service '" + service.Name + "' still has deployments. Delete them first or add comp=media.");
                sub.CloudServices.Remove(service);
                return Accepted(media ? 202 : 200);
            }
            var bySlot = Eq(s[4], "deploymentslots");
            if (s.Length < 6 || !bySlot && !Eq(s[4], "deployments"))
                return Error(404, "ResourceNotFound", "The requested resource does not exist.");
            var deployment = Find(service.Deployments, d => bySlot ? d.Slot : d.Name, s[5]);
            if (deployment == null)
                return Error(404, "ResourceNotFound", "No deployment '" + s[5] + "' was found in hosted service '" + service.Name + "'.");
            if (s.Length == 6)
            {
                if (method == "DELETE")
                {
                    service.Deployments.Remove(deployment);
                    return Accepted(202);
                }
                return method == "POST" && Eq(query["comp"], "status") ? UpdateDeploymentStatus(deployment, body) : BadVerb(method);
            }
            var roleSegment = Eq(s[6], "roles") || Eq(s[6], "roleinstances");
            if (method == "POST" && s.Length == 8 && Eq(s[6], "roles") && Eq(s[7], "Operations"))
                return RoleOperation(deployment, body, null);
            if (method == "POST" && s.Length == 9 && roleSegment && Eq(s[8], "Operations"))
                return RoleOperation(deployment, body, s[7]);
            if (method == "DELETE" && s.Length == 8 && Eq(s[6], "roles"))
            {
                var role = Find(deployment.Roles, r => r.RoleName, s[7]);
                if (role == null)
                    return Error(404, "ResourceNotFound", "The role '" + s[7] + "' does not exist in deployment '" + deployment.Name + "'.");
                if (deployment.Roles.Count == 1)
                    return Error(400, "BadRequest", "The role '" + role.RoleName + "' is the only role in deployment '" + deployment.Name + "'. Delete the deployment instead.");
                deployment.Roles.Remove(role);
                return Accepted(202);
            }
            return Error(404, "ResourceNotFound", "The requested resource does not exist.");
        }

        Reply UpdateDeploymentStatus(DeploymentState deployment, string body)
        {
            var status = (string)ParseBody(body)?.Element(A + "Status");
            if (status != "Running" && status != "Suspended")
                return Error(400, "BadRequest", "The deployment status must be Running or Suspended.");
            deployment.Status = status;
            foreach (var role in deployment.Roles)
                SetPower(role, status == "Running", role.InstanceStatus == "StoppedDeallocated");
            // The change is applied before the 202 is sent, so nothing is left in progress; Route
            // has no operations path, so the x-ms-request-id cannot be polled for status as it can
            // on Azure.
            return Accepted(202);
        }

        Reply RoleOperation(DeploymentState deployment, string body, string roleName)
        {
            var operation = ParseBody(body);
            if (operation == null)
                return Error(400, "InvalidXmlRequest", "The request body is not valid XML in the Azure namespace.");
            var kind = operation.Name.LocalName;
            var start = kind == "StartRolesOperation" || kind == "StartRoleOperation" || kind == "RestartRoleOperation";
            if (!start && kind != "ShutdownRolesOperation" && kind != "ShutdownRoleOperation")
                return Error(400, "BadRequest", "Unknown operation '" + kind + "'.");
            var names = roleName != null ? new[] { roleName } : operation.Elements(A + "Roles").Elements(A + "Name").Select(n => n.Value).ToArray();
            if (names.Length == 0)
                return Error(400, "BadRequest", "No roles were given.");
            var roles = names.Select(n => deployment.Roles.FirstOrDefault(r => Eq(r.RoleName, n) || Eq(r.InstanceName, n))).ToList();
            var missing = Array.FindIndex(roles.ToArray(), r => r == null);
            if (missing >= 0)
                return Error(404, "ResourceNotFound", "The role '" + names[missing] + "' does not exist in deployment '" + deployment.Name + "'.");
            var deallocate = (string)operation.Element(A + "PostShutdownAction") == "StoppedDeallocated";
            foreach (var role in roles)
                SetPower(role, start, deallocate);
            // As Azure: a deployment whose VMs are all stopped (deallocated) is Suspended; starting a VM runs it again.
            if (start || deployment.Roles.All(r => r.InstanceStatus == "StoppedDeallocated"))
                deployment.Status = start ? "Running" : "Suspended";
            return Accepted(202);
        }

        static void SetPower(RoleState role, bool start, bool deallocate)
        {
            role.PowerState = start ? "Started" : "Stopped";
            role.InstanceStatus = start ? "ReadyRole" : deallocate ? "StoppedDeallocated" : "StoppedVM";
        }

        Reply WebSpaces(string method, string[] s, string body, SubscriptionState sub, NameValueCollection headers)
        {
            if (s.Length == 3)
            {
                if (method != "GET")
                    return BadVerb(method);
                var reply = new Reply();
                reply.Body = Root("WebSpaces", Page(sub.WebSpaces, headers, reply).Select(w => new XElement(A + "WebSpace",
                    El("AvailabilityState", "Normal"), El("GeoRegion", w.GeoRegion), El("Name", w.Name), El("Plan", "VirtualDedicatedPlan"),
                    El("Status", "Ready"), El("Subscription", sub.Id)))).ToString(SaveOptions.DisableFormatting);
                return reply;
            }
            var space = Find(sub.WebSpaces, w => w.Name, s[3]);
            if (space == null)
                return Error(404, "NotFound", "Cannot find WebSpace with name " + s[3] + ".");
            if (s.Length < 5 || !Eq(s[4], "sites") || s.Length > 6)
                return Error(404, "NotFound", "The requested resource does not exist.");
            if (s.Length == 5)
            {
                if (method != "GET")
                    return BadVerb(method);
                var reply = new Reply();
                reply.Body = Root("Sites", Page(space.Sites, headers, reply).Select(x => SiteXml(space, x))).ToString(SaveOptions.DisableFormatting);
                return reply;
            }
            var site = Find(space.Sites, x => x.Name, s[5]);
            if (site == null)
                return Error(404, "NotFound", "Cannot find WebSite with name " + s[5] + ".");
            switch (method)
            {
                case "GET":
                    return Xml(SiteXml(space, site));
                case "DELETE":
                    space.Sites.Remove(site);
                    return Accepted(200);
                // Only State is taken from the sent site; any other properties in the body are
                // ignored, unlike Azure, which applies them.
                case "PUT":
                    var sent = ParseBody(body);
                    if (sent == null)
                        return Error(400, "InvalidXmlRequest", "The request body is not valid XML in the Azure namespace.");
                    var state = sent.Element(A + "State");
                    if (state != null && (string)state.Attribute(I + "nil") != "true")
                    {
                        if (state.Value != "Running" && state.Value != "Stopped")
                            return Error(400, "BadRequest", "The site state must be Running or Stopped.");
                        site.State = state.Value;
                    }
                    return Xml(SiteXml(space, site));
                default:
                    return BadVerb(method);
            }
        }

        IEnumerable<T> Page<T>(List<T> items, NameValueCollection headers, Reply reply)
        {
            var first = int.TryParse(headers?["x-ms-continuation-token"], out var token) ? token : 0;
            if (State.PageSize <= 0)
                return items.Skip(first);
            if (first + State.PageSize < items.Count)
                reply.Headers["x-ms-continuation-token"] = (first + State.PageSize).ToString();
            return items.Skip(first).Take(State.PageSize);
        }

        XElement SubscriptionXml(SubscriptionState sub)
        {
            var cores = sub.CloudServices.SelectMany(c => c.Deployments).SelectMany(d => d.Roles)
                .Where(r => r.InstanceStatus != "StoppedDeallocated").Sum(r => Cores(r.Size));
            return Root("Subscription",
                El("SubscriptionID", sub.Id), El("SubscriptionName", sub.Name), El("SubscriptionStatus", sub.Status),
                El("AccountAdminLiveEmailId", sub.AdminEmail), El("ServiceAdminLiveEmailId", sub.AdminEmail),
                El("MaxCoreCount", sub.MaxCoreCount), El("MaxStorageAccounts", sub.MaxStorageAccounts), El("MaxHostedServices", sub.MaxHostedServices),
                El("CurrentCoreCount", cores), El("CurrentHostedServices", sub.CloudServices.Count), El("CurrentStorageAccounts", sub.CurrentStorageAccounts));
        }

        /// <summary>
        /// Sizes not matched here count as one core, so CurrentCoreCount differs from Azure for any
        /// other size.
        /// </summary>
        static int Cores(string size) => size switch { "Medium" or "A2" => 2, "Large" or "A3" => 4, "ExtraLarge" or "A4" => 8, _ => 1 };

        XElement ServiceXml(SubscriptionState sub, CloudServiceState service, bool detail)
        {
            var inGroup = !string.IsNullOrEmpty(service.AffinityGroup);
            var element = new XElement(A + "HostedService",
                El("Url", BaseUrl + sub.Id + "/services/hostedservices/" + service.Name),
                El("ServiceName", service.Name),
                new XElement(A + "HostedServiceProperties",
                    El("Description", service.Description ?? ""),
                    inGroup ? El("AffinityGroup", service.AffinityGroup) : El("Location", service.Location),
                    El("Label", Base64(service.Label ?? service.Name)),
                    El("Status", service.Status),
                    new XElement(A + "ExtendedProperties", inGroup ? new XElement(A + "ExtendedProperty", El("Name", "ResourceLocation"), El("Value", service.Location)) : null)),
                detail ? new XElement(A + "Deployments", service.Deployments.Select(d => DeploymentXml(service, d))) : null);
            return detail ? Root(element) : element;
        }

        static XElement DeploymentXml(CloudServiceState service, DeploymentState d)
        {
            var vip = d.VirtualIPs.FirstOrDefault();
            // Each role is reported with one instance, upgrade and fault domain 0, an empty
            // SdkVersion and RollbackAllowed false whatever the state holds, where Azure reports
            // the deployment's real values.
            var configuration = "<ServiceConfiguration serviceName=\"" + service.Name + "\" xmlns=\"http://schemas.microsoft.com/ServiceHosting/2008/10/ServiceConfiguration\">"
                + string.Concat(d.Roles.Select(r => "<Role name=\"" + r.RoleName + "\"><Instances count=\"1\" /></Role>")) + "</ServiceConfiguration>";
            return new XElement(A + "Deployment",
                El("Name", d.Name), El("DeploymentSlot", d.Slot), El("PrivateID", d.PrivateId), El("Status", d.Status),
                El("Label", Base64(d.Name)), El("Url", d.Url), El("Configuration", Base64(configuration)),
                new XElement(A + "RoleInstanceList", d.Roles.Select(r => new XElement(A + "RoleInstance",
                    El("RoleName", r.RoleName), El("InstanceName", r.InstanceName ?? r.RoleName), El("InstanceStatus", r.InstanceStatus),
                    El("InstanceUpgradeDomain", 0), El("InstanceFaultDomain", 0), El("InstanceSize", r.Size), El("IpAddress", r.IpAddress),
                    El("PowerState", r.PowerState), El("HostName", r.InstanceName ?? r.RoleName)))),
                El("UpgradeDomainCount", 1),
                new XElement(A + "RoleList", d.Roles.Select(r => new XElement(A + "Role", new XAttribute(I + "type", "PersistentVMRole"),
                    El("RoleName", r.RoleName), El("RoleType", "PersistentVMRole"),
                    new XElement(A + "ConfigurationSets", new XElement(A + "ConfigurationSet", new XAttribute(I + "type", "NetworkConfigurationSet"),
                        El("ConfigurationSetType", "NetworkConfiguration"),
                        new XElement(A + "InputEndpoints", r.Endpoints.Select(e => new XElement(A + "InputEndpoint",
                            El("LocalPort", e.LocalPort), El("Name", e.Name), El("Port", e.Port), El("Protocol", e.Protocol), El("Vip", vip)))))),
                    new XElement(A + "OSVirtualHardDisk", El("HostCaching", "ReadWrite"), El("SourceImageName", r.SourceImageName), El("OS", r.OS)),
                    El("RoleSize", r.Size)))),
                El("SdkVersion", ""), El("Locked", d.Locked), El("RollbackAllowed", false),
                string.IsNullOrEmpty(d.VirtualNetworkName) ? null : El("VirtualNetworkName", d.VirtualNetworkName),
                new XElement(A + "VirtualIPs", d.VirtualIPs.Select(v => new XElement(A + "VirtualIP", El("Address", v), El("IsDnsProgrammed", true)))),
                El("InternalDnsSuffix", d.InternalDnsSuffix));
        }

        // Members of a DataContract are read in ordinal order (EnabledHostNames, Name, SKU, State, WebSpace); keep it.
        static XElement SiteXml(WebSpaceState space, SiteState site) => new XElement(A + "Site",
            El("AvailabilityState", "Normal"), El("Enabled", true),
            new XElement(A + "EnabledHostNames", new XAttribute(XNamespace.Xmlns + "a", Arrays), site.HostNames.Select(h => new XElement(Arrays + "string", h))),
            new XElement(A + "HostNames", new XAttribute(XNamespace.Xmlns + "a", Arrays), site.HostNames.Select(h => new XElement(Arrays + "string", h))),
            El("Name", site.Name), El("SKU", site.Sku), El("State", site.State), El("UsageState", "Normal"), El("WebSpace", space.Name));

        /// <summary>
        /// Any request to the root or signin path gets the signed-in page and a fresh cookie
        /// without asking for credentials, unlike the real sign-in page.
        /// </summary>
        Reply SignIn()
        {
            var reply = new Reply { ContentType = "text/html; charset=utf-8" };
            reply.Headers["Set-Cookie"] = "MamSignIn=" + Guid.NewGuid().ToString("N") + "; Path=/";
            reply.Body = "<!DOCTYPE html><html><head><title>Sign in</title></head><body><h1>Signed in</h1>"
                + "<p>Signed in to the Azure management stand-in.</p>"
                + "<p><a id=\"download\" href=\"/PublishSettings/GetPublishSettings\">Download the publish settings</a></p></body></html>";
            return reply;
        }

        /// <summary>
        /// The file is served without checking the sign-in cookie, and the certificate comes
        /// unchanged from the state on every download, whereas Azure creates a new management
        /// certificate for each download.
        /// </summary>
        Reply PublishSettings()
        {
            var reply = new Reply();
            reply.Headers["Content-Disposition"] = "attachment; filename=credentials.publishsettings";
            reply.Body = new XElement("PublishData", new XElement("PublishProfile",
                new XAttribute("PublishMethod", "AzureServiceManagementAPI"), new XAttribute("Url", BaseUrl),
                new XAttribute("ManagementCertificate", State.ManagementCertificate),
                State.Subscriptions.Select(x => new XElement("Subscription", new XAttribute("Id", x.Id), new XAttribute("Name", x.Name))))).ToString();
            return reply;
        }

        static XElement ParseBody(string body)
        {
            try
            {
                var element = XElement.Parse(body);
                return element.Name.Namespace == A ? element : null;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        static XElement El(string name, object value) => new XElement(A + name, value);

        static XElement Root(string name, params object[] content) => Root(new XElement(A + name, content));

        static XElement Root(XElement element)
        {
            element.Add(new XAttribute(XNamespace.Xmlns + "i", I));
            return element;
        }

        static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));

        static Reply Xml(XElement element) => new Reply { Body = element.ToString(SaveOptions.DisableFormatting) };

        static Reply Accepted(int status) => new Reply { Status = status, ContentType = null };

        static Reply BadVerb(string method) => Error(400, "InvalidHttpVerb", "The HTTP verb " + method + " is not supported for this resource.");

        static Reply Error(int status, string code, string message) => new Reply
        {
            Status = status,
            Body = new XElement(A + "Error", El("Code", code), El("Message", message)).ToString(SaveOptions.DisableFormatting)
        };
    }
}
