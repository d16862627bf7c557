// Stands in for the Zeroconf library (ZeroconfResolver, IZeroconfHost): mDNS browsing through Makaretu.Dns.Multicast.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Zeroconf
{
    /// <summary>
    /// Only two members here, whereas Zeroconf's IZeroconfHost also carries Id, IPAddresses and
    /// Services.
    /// </summary>
    public interface IZeroconfHost
    {
        string DisplayName { get; }
        string IPAddress { get; }
    }

    public static class ZeroconfResolver
    {
        private class Host : IZeroconfHost
        {
            public string DisplayName { get; set; }
            public string IPAddress { get; set; }
        }

        /// <summary>Asks for the PTR records of the service, then pairs each instance with its SRV and A records.</summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime)
        {
            var records = new List<ResourceRecord>();
            using (var mdns = new MulticastService())
            {
                mdns.NetworkInterfaceDiscovered += (s, e) => mdns.SendQuery(protocol, type: DnsType.PTR);
                mdns.AnswerReceived += (s, e) => { lock (records) records.AddRange(e.Message.Answers.Concat(e.Message.AdditionalRecords)); };
                mdns.Start();
                await Task.Delay(scanTime);
                mdns.Stop();
            }
            ResourceRecord[] all;
            lock (records) all = records.ToArray();
            DomainName service = protocol;
            var hosts = new List<IZeroconfHost>();
            foreach (var instance in all.OfType<PTRRecord>().Where(r => r.Name == service).Select(r => r.DomainName).Distinct())
            {
                var srv = all.OfType<SRVRecord>().FirstOrDefault(r => r.Name == instance);
                var a = srv == null ? null : all.OfType<ARecord>().FirstOrDefault(r => r.Name == srv.Target);
                if (a != null)
                    hosts.Add(new Host { DisplayName = instance.Labels[0], IPAddress = a.Address.ToString() });
            }
            return hosts;
        }
    }
}
