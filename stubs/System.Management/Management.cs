// Stands in for WMI (System.Management) under Mono on Linux: answers the query for
// Win32_OperatingSystem's LastBootUpTime with the start time of this machine's process 1.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace System.Management
{
    public class ObjectQuery
    {
    }

    public class SelectQuery : ObjectQuery
    {
        /// <summary>
        /// The query string is ignored in this stub, unlike System.Management, which parses it.
        /// </summary>
        public SelectQuery(string queryOrClassName)
        {
        }
    }

    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(ObjectQuery query)
        {
        }

        /// <summary>
        /// Ignores the query and always returns one object that holds only LastBootUpTime.
        /// System.Management instead runs the query against WMI and returns whatever matches.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            // Process 1 started (/proc/1/stat field 22) this many clock ticks, 100 a second, after boot; /proc/uptime
            // counts seconds since boot. Both are cut to whole ticks: one tick more keeps the time from falling before the start.
            string stat = File.ReadAllText("/proc/1/stat");
            double started = (long.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[19]) + 1) / 100.0;
            double uptime = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture);
            DateTimeOffset boot = DateTimeOffset.Now.AddSeconds(started - uptime);
            ManagementObject os = new ManagementObject();
            os.Properties.Add("LastBootUpTime", boot.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture)
                + ((int)boot.Offset.TotalMinutes).ToString("+000;-000", CultureInfo.InvariantCulture));
            return new ManagementObjectCollection(os);
        }
    }

    public class ManagementObjectCollection
    {
        private readonly ManagementBaseObject[] _objects;

        internal ManagementObjectCollection(params ManagementBaseObject[] objects)
        {
            this._objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(this._objects);
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            private readonly ManagementBaseObject[] _objects;
            private int _index = -1;

            internal ManagementObjectEnumerator(ManagementBaseObject[] objects)
            {
                this._objects = objects;
            }

            public ManagementBaseObject Current
            {
                get { return this._objects[this._index]; }
            }

            public bool MoveNext()
            {
                return ++this._index < this._objects.Length;
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementBaseObject
    {
        private readonly PropertyDataCollection _properties = new PropertyDataCollection();

        public PropertyDataCollection Properties
        {
            get { return this._properties; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, PropertyData> _properties = new Dictionary<string, PropertyData>();

        public PropertyData this[string propertyName]
        {
            get { return this._properties[propertyName]; }
        }

        public void Add(string propertyName, object propertyValue)
        {
            this._properties[propertyName] = new PropertyData { Value = propertyValue };
        }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public sealed class ManagementDateTimeConverter
    {
        // dmtfDate: yyyyMMddHHmmss.ffffff followed by the UTC offset in minutes (+UUU or -UUU); returns local time.
        public static DateTime ToDateTime(string dmtfDate)
        {
            DateTime time = DateTime.ParseExact(dmtfDate.Substring(0, 21), "yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture);
            return new DateTimeOffset(time, TimeSpan.FromMinutes(int.Parse(dmtfDate.Substring(21), CultureInfo.InvariantCulture))).LocalDateTime;
        }
    }
}
