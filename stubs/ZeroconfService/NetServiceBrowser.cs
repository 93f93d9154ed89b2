// Stands in for the ZeroconfService library (a .NET wrapper around Apple's Bonjour service):
// browses with Makaretu.Dns.Multicast instead of asking the Bonjour service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Makaretu.Dns;

namespace ZeroconfService
{
    public delegate void ServiceFound(NetServiceBrowser browser, NetService service, bool moreComing);
    public delegate void ServiceRemoved(NetServiceBrowser browser, NetService service, bool moreComing);

    /// <summary>
    /// Finds the instances of one service type, asking again every few seconds.
    /// </summary>
    public class NetServiceBrowser
    {
        private DomainName _type;
        private MulticastService _mdns;
        private ManualResetEvent _stop;
        private Dictionary<DomainName, NetService> _services = new Dictionary<DomainName, NetService>();

        public event ServiceFound DidFindService;
        public event ServiceRemoved DidRemoveService;

        public void SearchForService(string type, string domain)
        {
            this._type = new DomainName(type + "." + domain.TrimEnd('.'));
            this._mdns = new MulticastService();
            this._mdns.AnswerReceived += this.AnswerReceived;
            this._mdns.Start();
            this._stop = new ManualResetEvent(false);
            Thread thread = new Thread(this.Query);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            if (this._stop != null)
            {
                this._stop.Set();
                this._mdns.Stop();
            }
        }

        /// <summary>
        /// Runs on a thread of its own: sending waits for the thread pool, which Makaretu also
        /// needs to receive.
        /// </summary>
        private void Query()
        {
            do
            {
                this._mdns.SendQuery(this._type, DnsClass.IN, (DnsType)DNSServiceType.kDNSServiceType_PTR);
            }
            while (!this._stop.WaitOne(2000));
        }

        /// <summary>
        /// A PTR answer for the service type names an instance; with a TTL of 0 it is the
        /// instance's goodbye.
        /// </summary>
        private void AnswerReceived(object sender, MessageEventArgs e)
        {
            foreach (PTRRecord ptr in e.Message.Answers.OfType<PTRRecord>())
            {
                if (ptr.Name != this._type)
                {
                    continue;
                }
                NetService service;
                bool goodbye = ptr.TTL == TimeSpan.Zero;
                lock (this._services)
                {
                    // Nothing new: an instance already found, or the goodbye of one never found.
                    if (this._services.TryGetValue(ptr.DomainName, out service) != goodbye)
                    {
                        continue;
                    }
                    if (goodbye)
                    {
                        this._services.Remove(ptr.DomainName);
                    }
                    else
                    {
                        service = new NetService(ptr.DomainName);
                        this._services[ptr.DomainName] = service;
                    }
                }
                if (goodbye && this.DidRemoveService != null)
                {
                    this.DidRemoveService(this, service, false);
                }
                else if (!goodbye && this.DidFindService != null)
                {
                    this.DidFindService(this, service, false);
                }
            }
        }
    }
}
