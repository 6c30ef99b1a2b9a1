// Stand-in for System.Management (WMI), whose Mono build throws NotImplementedException: the classes
// and members the Discovery Tool uses (NicManagement, ProcessExtensions), answering queries on the
// WMI classes it reads (Win32_NetworkAdapterConfiguration, Win32_Process; Win32.cs) from Linux.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> properties;

        internal PropertyDataCollection(IEnumerable<KeyValuePair<string, object>> values)
        {
            properties = values.Select(X => new PropertyData(X.Key, X.Value)).ToList();
        }

        public int Count { get { return properties.Count; } }

        /// <summary>
        /// WMI property names ignore case; an unknown name throws "Not found" as WMI does.
        /// </summary>
        public PropertyData this[string propertyName]
        {
            get
            {
                PropertyData found = properties.Find(X => string.Equals(X.Name, propertyName, StringComparison.OrdinalIgnoreCase));
                if (null == found)
                {
                    throw new ManagementException("Not found");
                }
                return found;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return properties.GetEnumerator();
        }
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public override string ToString()
        {
            return Path;
        }
    }

    public class ManagementScope
    {
        internal ManagementScope(ManagementPath path)
        {
            Path = path;
        }

        public ManagementPath Path { get; private set; }
    }

    public class ManagementNamedValueCollection : IEnumerable
    {
        /// <summary>
        /// Always empty in this stub, which has no Add, unlike the library's collection, so reading
        /// any name here throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string name] { get { return values[name]; } }

        public IEnumerator GetEnumerator()
        {
            return values.Keys.GetEnumerator();
        }
    }

    public class ObjectGetOptions
    {
        private readonly ManagementNamedValueCollection context = new ManagementNamedValueCollection();

        public ManagementNamedValueCollection Context { get { return context; } }
    }

    public class ManagementBaseObject
    {
        internal const string Namespace = @"root\cimv2";

        internal ManagementBaseObject(string className, IEnumerable<KeyValuePair<string, object>> properties)
        {
            ClassName = className;
            Properties = new PropertyDataCollection(properties);
            // This stub gives only these three system properties. A real WMI object also carries
            // __PATH, __RELPATH, __GENUS and others.
            SystemProperties = new PropertyDataCollection(new[]
            {
                new KeyValuePair<string, object>("__CLASS", className),
                new KeyValuePair<string, object>("__NAMESPACE", Namespace),
                new KeyValuePair<string, object>("__SERVER", Environment.MachineName),
            });
        }

        internal string ClassName { get; private set; }

        public ManagementPath ClassPath
        {
            get { return new ManagementPath(string.Format(@"\\{0}\{1}:{2}", Environment.MachineName, Namespace, ClassName)); }
        }

        public PropertyDataCollection Properties { get; private set; }

        public PropertyDataCollection SystemProperties { get; private set; }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private readonly string key;

        internal ManagementObject(string className, string key, IEnumerable<KeyValuePair<string, object>> properties)
            : base(className, properties)
        {
            this.key = key;
            Options = new ObjectGetOptions();
        }

        /// <summary>
        /// The instance path, keyed by the class's key property (empty for a class).
        /// </summary>
        public ManagementPath Path
        {
            get
            {
                // Key values are written unquoted here, so Win32_Process comes out as Handle=42.
                // WMI quotes string keys, as in Handle="42".
                return new ManagementPath(null == key ? ClassPath.Path
                    : string.Format("{0}.{1}={2}", ClassPath.Path, key, Convert.ToString(this[key], CultureInfo.InvariantCulture)));
            }
        }

        public ManagementScope Scope
        {
            get { return new ManagementScope(new ManagementPath(string.Format(@"\\{0}\{1}", Environment.MachineName, Namespace))); }
        }

        public ObjectGetOptions Options { get; private set; }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            this.objects = objects.ToList();
        }

        public int Count { get { return objects.Count; } }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        /// <summary>
        /// This Dispose does nothing. The library's collection releases its underlying WMI
        /// enumerator here.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementClass : ManagementObject
    {
        /// <summary>
        /// A class by name ("Win32_Process") or path ("root\cimv2:Win32_Process").
        /// </summary>
        public ManagementClass(string path)
            : base(path.Substring(path.LastIndexOf(':') + 1), null, new KeyValuePair<string, object>[0])
        {
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Win32.Instances(ClassName));
        }
    }

    /// <summary>
    /// Runs WQL of the form "SELECT * FROM class [WHERE property = value [AND ...]]".
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// This stub accepts only SELECT * with equality tests joined by AND, compared as
        /// case-insensitive text. Real WQL also takes property lists, OR, LIKE and other
        /// comparisons.
        /// </summary>
        private static readonly Regex _reQuery = new Regex(@"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+(.+?))?\s*$", RegexOptions.IgnoreCase);

        private static readonly Regex _reCondition = new Regex(@"^\s*(\w+)\s*=\s*(['""]?)(.*?)\2\s*$");

        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match m = _reQuery.Match(query ?? string.Empty);
            if (!m.Success)
            {
                throw new ManagementException("Invalid query");
            }
            List<Match> conditions = Regex.Split(m.Groups[2].Value, @"\s+and\s+", RegexOptions.IgnoreCase)
                .Where(X => 0 < X.Trim().Length)
                .Select(X => _reCondition.Match(X))
                .ToList();
            if (conditions.Any(X => !X.Success))
            {
                throw new ManagementException("Invalid query");
            }
            return new ManagementObjectCollection(Win32.Instances(m.Groups[1].Value).Where(o => conditions.All(c =>
                string.Equals(Convert.ToString(o[c.Groups[1].Value], CultureInfo.InvariantCulture), c.Groups[3].Value, StringComparison.OrdinalIgnoreCase))));
        }

        public void Dispose()
        {
        }
    }
}
