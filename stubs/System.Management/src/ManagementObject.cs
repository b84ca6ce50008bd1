// Stand-in for the framework's System.Management (WMI) under Mono, with only the members that the
// code running here calls (011 HardwareAnalysis and DeviceParentInfo, 013 NetworkService, 003
// SpecialCollection), their signatures as the framework's. Instances come from WmiData (the file
// that WMI_DATA names); Put and the methods write back there. No events.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject()
        {
        }

        public virtual PropertyDataCollection Properties => new PropertyDataCollection(this);

        public object this[string propertyName]
        {
            get => GetPropertyValue(propertyName);
            set => Values[propertyName] = WmiData.ToValue(value);
        }

        /// <summary>
        /// A property name the instance lacks reads as null here, and setting one adds it.
        /// System.Management throws a ManagementException for a property the class does not define.
        /// </summary>
        public object GetPropertyValue(string propertyName) => Values.TryGetValue(propertyName, out var value) ? value : null;

        public void Dispose()
        {
        }

        internal void Fill(IDictionary<string, object> instance)
        {
            Values.Clear();
            foreach (var property in instance)
            {
                Values[property.Key] = WmiData.ToValue(property.Value);
            }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal readonly string Namespace;
        internal readonly string ClassName;
        internal readonly int Index;

        internal ManagementObject(string ns, string className, int index)
        {
            Namespace = ns;
            ClassName = className;
            Index = index;
        }

        /// <summary>Reads the instance again.</summary>
        public void Get() => Fill(WmiData.Read(Namespace, ClassName, Index) ?? throw new InvalidOperationException("Not found"));

        public ManagementPath Put()
        {
            WmiData.Write(this);
            return new ManagementPath();
        }

        /// <summary>
        /// Returns an empty object for any method name. The framework gives the method's declared
        /// in-parameters and throws for a method the class lacks.
        /// </summary>
        public ManagementBaseObject GetMethodParameters(string methodName) => new ManagementBaseObject();

        /// <summary>
        /// The args array is ignored, so "EnableStatic" called this way stores null addresses. The
        /// framework passes args as the in-parameters and copies out-parameters back into the
        /// array.
        /// </summary>
        public object InvokeMethod(string methodName, object[] args) => InvokeMethod(methodName, null, null)["ReturnValue"];

        /// <summary>Does what the method does to the instance's properties and writes it back.</summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            switch (methodName)
            {
                case "Enable":
                case "Disable":
                    this["NetEnabled"] = methodName == "Enable";
                    break;
                case "EnableDHCP":
                    this["DHCPEnabled"] = true;
                    break;
                case "EnableStatic":
                    this["IPAddress"] = inParameters?["IPAddress"];
                    this["IPSubnet"] = inParameters?["SubnetMask"];
                    this["DHCPEnabled"] = false;
                    break;
                case "SetGateways":
                    this["DefaultIPGateway"] = inParameters?["DefaultIPGateway"];
                    break;
                case "SetDNSServerSearchOrder":
                    this["DNSServerSearchOrder"] = inParameters?["DNSServerSearchOrder"];
                    break;
                default:
                    throw new InvalidOperationException("Method not found: " + methodName);
            }
            Put();
            var result = new ManagementBaseObject();
            // Every method that exists reports 0. The framework returns the method's own result
            // code.
            result["ReturnValue"] = 0u;
            return result;
        }
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path)
            : base(WmiData.Namespace(null), path, -1)
        {
        }

        public ManagementObjectCollection GetInstances() => new ManagementObjectCollection(WmiData.Instances(Namespace, ClassName));
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _scope;
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
            : this((string)null, queryString)
        {
        }

        public ManagementObjectSearcher(ObjectQuery query)
            : this((string)null, query.QueryString)
        {
        }

        public ManagementObjectSearcher(string scope, string queryString)
        {
            _scope = scope;
            _query = queryString;
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
            : this(scope.Path, query.QueryString)
        {
        }

        public ManagementObjectCollection Get() => new ManagementObjectCollection(WmiData.Select(_scope, _query));

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(_objects);

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementObject> _objects;
            private int _index = -1;

            internal ManagementObjectEnumerator(List<ManagementObject> objects)
            {
                _objects = objects;
            }

            public ManagementBaseObject Current => _objects[_index];

            object IEnumerator.Current => Current;

            public bool MoveNext() => ++_index < _objects.Count;

            public void Reset() => _index = -1;

            public void Dispose()
            {
            }
        }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly ManagementBaseObject _owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            _owner = owner;
        }

        public virtual PropertyData this[string propertyName] => new PropertyData(_owner, propertyName);

        public PropertyDataEnumerator GetEnumerator() => new PropertyDataEnumerator(_owner.Values.Keys.Select(k => new PropertyData(_owner, k)).ToList());

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public class PropertyDataEnumerator : IEnumerator
        {
            private readonly List<PropertyData> _properties;
            private int _index = -1;

            internal PropertyDataEnumerator(List<PropertyData> properties)
            {
                _properties = properties;
            }

            public PropertyData Current => _properties[_index];

            object IEnumerator.Current => Current;

            public bool MoveNext() => ++_index < _properties.Count;

            public void Reset() => _index = -1;
        }
    }

    public class PropertyData
    {
        private readonly ManagementBaseObject _owner;

        internal PropertyData(ManagementBaseObject owner, string name)
        {
            _owner = owner;
            Name = name;
        }

        public string Name { get; }

        public object Value
        {
            get => _owner[Name];
            set => _owner[Name] = value;
        }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Path = path;
        }

        internal string Path { get; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        internal string QueryString { get; }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string queryString)
            : base(queryString)
        {
        }
    }

    public class InvokeMethodOptions
    {
    }

    public class ManagementPath
    {
    }
}
