// Stands in for the ZeroconfService library (a .NET wrapper around Apple's Bonjour service):
// resolves with Makaretu.Dns.Multicast instead of asking the Bonjour service.
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Makaretu.Dns;

namespace ZeroconfService
{
    public delegate void ServiceResolved(NetService service);
    public delegate void ServiceNotResolved(NetService service);

    /// <summary>
    /// One service instance found by a NetServiceBrowser.
    /// </summary>
    public class NetService
    {
        private DomainName _fullName;
        private DomainName _target;
        private ArrayList _addresses = new ArrayList();
        private int _port;
        private byte[] _txt;
        private MulticastService _mdns;
        private DateTime _deadline;
        private ManualResetEvent _done;

        public event ServiceResolved DidResolveService;
        public event ServiceNotResolved DidNotResolveService;

        internal NetService(DomainName fullName)
        {
            this._fullName = fullName;
        }

        public string Name
        {
            get { return this._fullName.Labels[0]; }
        }

        public IList Addresses
        {
            get { return this._addresses; }
        }

        public int Port
        {
            get { return this._port; }
        }

        public byte[] TXTRecordData
        {
            get { return this._txt; }
        }

        /// <summary>
        /// Asks every second for the SRV and TXT records and then the host's address, until all
        /// have come or the time is up.
        /// </summary>
        public void ResolveWithTimeout(int seconds)
        {
            MulticastService mdns = new MulticastService();
            this._mdns = mdns;
            this._deadline = DateTime.Now.AddSeconds(seconds);
            this._done = new ManualResetEvent(false);
            mdns.AnswerReceived += this.AnswerReceived;
            mdns.Start();
            Thread thread = new Thread(this.Ask);
            thread.IsBackground = true;
            thread.Start(mdns);
        }

        private void Ask(object state)
        {
            MulticastService mdns = (MulticastService)state;
            while (DateTime.Now < this._deadline)
            {
                mdns.SendQuery(this._fullName, DnsClass.IN, (DnsType)DNSServiceType.kDNSServiceType_SRV);
                mdns.SendQuery(this._fullName, DnsClass.IN, (DnsType)DNSServiceType.kDNSServiceType_TXT);
                if (this._target != null)
                {
                    mdns.SendQuery(this._target, DnsClass.IN, (DnsType)DNSServiceType.kDNSServiceType_A);
                }
                if (this._done.WaitOne(1000))
                {
                    return;
                }
            }
            lock (this)
            {
                if (this._mdns == null)
                {
                    return;
                }
                this.Finish();
            }
            if (this.DidNotResolveService != null)
            {
                this.DidNotResolveService(this);
            }
        }

        private void AnswerReceived(object sender, MessageEventArgs e)
        {
            lock (this)
            {
                if (this._mdns == null)
                {
                    return;
                }
                ResourceRecord[] records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToArray();
                foreach (ResourceRecord record in records)
                {
                    if (record is SRVRecord && record.Name == this._fullName)
                    {
                        this._port = ((SRVRecord)record).Port;
                        this._target = ((SRVRecord)record).Target;
                    }
                    else if (record is TXTRecord && record.Name == this._fullName)
                    {
                        this._txt = record.GetData();
                    }
                }
                foreach (AddressRecord record in records.OfType<AddressRecord>())
                {
                    IPEndPoint endPoint = new IPEndPoint(record.Address, this._port);
                    if (record.Name == this._target && !this._addresses.Contains(endPoint))
                    {
                        this._addresses.Insert(record.Address.AddressFamily == AddressFamily.InterNetwork ? 0 : this._addresses.Count, endPoint);
                    }
                }
                if (this._txt == null || this._addresses.Count == 0 || ((IPEndPoint)this._addresses[0]).AddressFamily != AddressFamily.InterNetwork)
                {
                    return;
                }
                this.Finish();
            }
            if (this.DidResolveService != null)
            {
                this.DidResolveService(this);
            }
        }

        private void Finish()
        {
            this._mdns.Stop();
            this._mdns = null;
            this._done.Set();
        }

        /// <summary>
        /// Splits TXT record data (length-prefixed "key=value" strings) into key -> UTF-8 value bytes.
        /// </summary>
        public static IDictionary DictionaryFromTXTRecordData(byte[] txtRecords)
        {
            Hashtable dictionary = new Hashtable();
            for (int i = 0; i < txtRecords.Length; i += txtRecords[i] + 1)
            {
                string[] pair = Encoding.UTF8.GetString(txtRecords, i + 1, txtRecords[i]).Split(new char[] { '=' }, 2);
                dictionary[pair[0]] = pair.Length > 1 ? Encoding.UTF8.GetBytes(pair[1]) : null;
            }
            return dictionary;
        }
    }
}
