/*
 * Fetches one Azure cloud service's details as XML over HTTP and maps them into a list of
 * Deployment models. ExecuteAsync builds the request URI, awaits the XML response and hands it to
 * Parse. The list is assigned inside a delegate passed to Invoker.InvokeSafeAction, so the caller
 * gets whatever that delegate set, or null if it set nothing. Parse reads the service location
 * once, then walks each Deployment element. It collects that deployment's virtual IP addresses and
 * turns each instance of each persistent VM role into a VirtualMachine carrying the deployment's
 * names, the location and the role's input endpoints.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager
{
    public static class GetDeploymentsCommand
    {
        /// <summary>
        /// Template where {0} is the subscription id and {1} the cloud service name;
        /// embed-detail=true makes the response include the deployment elements that Parse reads.
        /// </summary>
        private static string GetCloudServiceUri => Core.AzureApi.Azure.ServiceUrl + "{0}/services/hostedservices/{1}?embed-detail=true";

        public static async Task<IList<Deployment>> ExecuteAsync(IHttpClient client, string subscriptionId, string cloudServiceName)
        {
            var uri = UriBuilder.Create(GetCloudServiceUri, subscriptionId, cloudServiceName);

            var response = await client.GetAsync<XmlDocument>(uri);

            // Starts as null, so null is returned if the delegate below never assigns it.
            IList<Deployment> deployments = null;

            await Invoker.InvokeSafeAction(() =>
            {
                deployments = Parse(response, subscriptionId, cloudServiceName);
            });

            return deployments;
        }

        private static List<Deployment> Parse(XmlDocument document, string subscriptionId, string cloudServiceName)
        {
            Dalveno.Logger.LogVerbose("GetDetailedCloudServiceCommand: ParseVirtualMachines => Mapping Xml to cloud service...");

            var selector = new XmlSelector(document);
            // Every XPath below depends on these two prefixes: a for the Azure schema elements,
            // and i for the XML Schema instance type attribute used to filter roles and
            // configuration sets.
            selector.AddNamespace("a", "http://schemas.microsoft.com/windowsazure");
            selector.AddNamespace("i", "http://www.w3.org/2001/XMLSchema-instance");

            // The location is read once per service and copied onto every deployment and every
            // VirtualMachine.
            var location = selector.GetNodeInnerText(document, "/a:HostedService/a:HostedServiceProperties/a:Location");
            if (string.IsNullOrWhiteSpace(location))
            {
                // Fallback when Location is missing or blank: find the ExtendedProperty whose Name
                // text is ResourceLocation and take the first Value element after it.
                location = selector.GetNodeInnerText(document, "/a:HostedService/a:HostedServiceProperties/a:ExtendedProperties/a:ExtendedProperty/a:Name[text() = 'ResourceLocation']/following-sibling::a:Value[1]");
            }

            var deployments = new List<Deployment>();

            // The leading // matches Deployment elements at any depth, so a response without any
            // yields an empty list rather than null.
            var deploymentNodes = selector.GetNodes(document, "//a:Deployment");

            foreach (var deploymentNode in deploymentNodes)
            {
                var deployment = new Deployment
                {
                    Name = selector.GetNodeInnerText(deploymentNode, "a:Name"),
                    PrivatId = selector.GetNodeInnerText(deploymentNode, "a:PrivateID"),
                    Url = selector.GetNodeInnerText(deploymentNode, "a:Url"),
                    Configuration = selector.GetNodeInnerText(deploymentNode, "a:Configuration"),
                    Dns = selector.GetNodeInnerText(deploymentNode, "a:InternalDnsSuffix"),
                    SdkVersion = selector.GetNodeInnerText(deploymentNode, "a:SdkVersion"),
                    VirtualNetworkName = selector.GetNodeInnerText(deploymentNode, "a:VirtualNetworkName"),
                    Locked = selector.GetNodeInnerTextAsBool(deploymentNode, "a:Locked"),
                    Slot = selector.GetNodeInnerTextAsEnum<DeploymentSlot>(deploymentNode, "a:DeploymentSlot"),
                    Status = selector.GetNodeInnerTextAsEnum<DeploymentStatus>(deploymentNode, "a:Status"),
                    SubscriptionId = subscriptionId,
                    CloudServiceName = cloudServiceName,
                    Location = location,
                    VirtualIPs = new List<string>(),
                    Instances = new List<VirtualMachine>()
                };

                // The leading .// keeps the search inside this deployment, so addresses from other
                // deployments are not mixed in.
                var virtualIPNodes = selector.GetNodes(deploymentNode, ".//a:VirtualIP");

                foreach (var virtualIPNode in virtualIPNodes)
                {
                    deployment.VirtualIPs.Add(selector.GetNodeInnerText(virtualIPNode, "a:Address"));
                }

                // Only roles typed PersistentVMRole become VirtualMachine entries; roles of any
                // other type are ignored.
                var roleNodes = selector.GetNodes(deploymentNode, ".//a:Role[@i:type='PersistentVMRole']");

                foreach (var roleNode in roleNodes)
                {
                    var roleName = selector.GetNodeInnerText(roleNode, "a:RoleName");
                    // The role name is the only link between a role and its RoleInstance elements,
                    // so an unnamed role cannot be matched and is skipped.
                    if (string.IsNullOrEmpty(roleName))
                    {
                        continue;
                    }
                    var operatingSystem = selector.GetNodeInnerText(roleNode, "a:OSVirtualHardDisk/a:OS");
                    var sourceImageName = selector.GetNodeInnerText(roleNode, "a:OSVirtualHardDisk/a:SourceImageName");

                    // Endpoint nodes are read once per role and reused for every instance of that
                    // role, because input endpoints are defined on the role, not on the instance.
                    var endpointNodes = selector.GetNodes(roleNode, "a:ConfigurationSets/a:ConfigurationSet[@i:type='NetworkConfigurationSet']/a:InputEndpoints/a:InputEndpoint");

                    // Instances are matched by the text of their RoleName child and searched only
                    // within the current deployment.
                    var roleInstanceNodes = selector.GetNodes(deploymentNode, string.Format(".//a:RoleInstance[a:RoleName = '{0}']", roleName));

                    foreach (var roleInstanceNode in roleInstanceNodes)
                    {
                        var vm = new VirtualMachine
                        {
                            SubsriptionId = subscriptionId,
                            CloudServiceName = cloudServiceName,
                            DeploymentName = deployment.Name,
                            DeploymentPrivateId = deployment.PrivatId,
                            RoleName = roleName,
                            RoleInstanceName = selector.GetNodeInnerText(roleInstanceNode, "a:InstanceName"),
                            HostName = selector.GetNodeInnerText(roleInstanceNode, "a:HostName"),
                            InternalIpAddress = selector.GetNodeInnerText(roleInstanceNode, "a:IpAddress"),
                            Size = selector.GetNodeInnerText(roleInstanceNode, "a:InstanceSize"),
                            OperatingSystem = operatingSystem,
                            SourceImageName = sourceImageName,
                            InternalDnsSuffix = deployment.Dns,
                            Location = location,
                            Endpoints = new List<Endpoint>(),
                            PowerStatus = selector.GetNodeInnerTextAsEnum<PowerStatus>(roleInstanceNode, "a:PowerState"),
                            InstanceStatus = selector.GetNodeInnerTextAsEnum<InstanceStatus>(roleInstanceNode, "a:InstanceStatus")
                        };

                        // Each VirtualMachine gets its own Endpoint objects built from the shared
                        // nodes; for example, a role with two instances and three input endpoints
                        // yields two VirtualMachines with three Endpoints each.
                        foreach (var endpointNode in endpointNodes)
                        {
                            var endpoint = new Endpoint
                            {
                                Name = selector.GetNodeInnerText(endpointNode, "a:Name"),
                                Vip = selector.GetNodeInnerText(endpointNode, "a:Vip"),
                                Protocol = selector.GetNodeInnerText(endpointNode, "a:Protocol"),
                                Port = selector.GetNodeInnerTextAsInt(endpointNode, "a:Port"),
                                LocalPort = selector.GetNodeInnerTextAsInt(endpointNode, "a:LocalPort")
                            };
                            vm.Endpoints.Add(endpoint);
                        }

                        // The public VIP comes from the first endpoint only; a role without input
                        // endpoints leaves PublicVirtualIpAddress unset.
                        if (vm.Endpoints.Count > 0)
                        {
                            vm.PublicVirtualIpAddress = vm.Endpoints[0].Vip;
                        }

                        deployment.Instances.Add(vm);
                    }
                }

                // A deployment is added even when it has no persistent VM roles, in which case its
                // Instances list stays empty.
                deployments.Add(deployment);
            }

            return deployments;
        }
    }
}
