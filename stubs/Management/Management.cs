// Stand-in for WMI (System.Management), which Mono does not implement. The machine is an XML file
// named by the environment variable BC_MACHINE_FILE (default: sample-machine.xml beside this
// assembly): one element per WMI instance, named by its class (Win32_NetworkAdapter,
// Win32_POTSModem, Win32_OperatingSystem, Win32_BIOS), its properties as attributes. Queries are
// WQL (SELECT ... FROM class [WHERE ...] with =, !=, <>, IS [NOT] NULL, [NOT] LIKE, AND, OR,
// NOT and parentheses), evaluated against the file as it is at the time of the query. The
// adapter methods Enable and Disable change the adapter's state in the file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    internal static class Machine
    {
        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("BC_MACHINE_FILE");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetDirectoryName(typeof(Machine).Assembly.Location), "sample-machine.xml");
                }
                return path;
            }
        }

        public static List<ManagementObject> Instances(string className, Func<ManagementObject, bool> filter)
        {
            XDocument machine = XDocument.Load(FilePath);
            // A class with no elements in the file gives an empty collection, whereas real WMI
            // throws a ManagementException for an invalid class.
            return machine.Root.Elements()
                .Where(e => e.Name.LocalName.Equals(className, StringComparison.OrdinalIgnoreCase))
                .Select(e => new ManagementObject(e.Name.LocalName, e.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value, StringComparer.OrdinalIgnoreCase)))
                .Where(filter)
                .ToList();
        }

        /// <summary>
        /// Sets properties of the instance with the given class and key in the machine file.
        /// </summary>
        public static void Update(string className, string keyName, string keyValue, IDictionary<string, string> values)
        {
            string path = FilePath;
            XDocument machine = XDocument.Load(path);
            XElement instance = machine.Root.Elements().FirstOrDefault(e => e.Name.LocalName.Equals(className, StringComparison.OrdinalIgnoreCase)
                && string.Equals((string)e.Attribute(keyName), keyValue, StringComparison.OrdinalIgnoreCase));
            if (instance == null)
            {
                throw new ManagementException("Not found");
            }
            foreach (KeyValuePair<string, string> value in values)
            {
                instance.SetAttributeValue(value.Key, value.Value);
            }
            machine.Save(path);
        }
    }

    public class PropertyData
    {
        public object Value { get; internal set; }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementObject owner;

        internal PropertyDataCollection(ManagementObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string propertyName]
        {
            get { return new PropertyData { Value = owner[propertyName] }; }
        }
    }

    public class ManagementObject
    {
        private readonly string className;
        private readonly Dictionary<string, string> properties;

        internal ManagementObject(string className, Dictionary<string, string> properties)
        {
            this.className = className;
            this.properties = properties;
        }

        /// <summary>
        /// The property's value, or null when the instance has none.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                string value;
                // Every value here is a string taken from the machine file, and a missing property
                // gives null. Real WMI returns typed values, such as a bool for NetEnabled and a
                // UInt16 for NetConnectionStatus, and throws a ManagementException for an unknown
                // property name.
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }

        /// <summary>
        /// Win32_NetworkAdapter.Enable and Disable; they return 0 (done) as WMI does.
        /// </summary>
        public object InvokeMethod(string methodName, object[] args)
        {
            if (!className.Equals("Win32_NetworkAdapter", StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException("Method not found: " + className + "." + methodName);
            }
            bool enable;
            if (methodName.Equals("Enable", StringComparison.OrdinalIgnoreCase))
            {
                enable = true;
            }
            else if (methodName.Equals("Disable", StringComparison.OrdinalIgnoreCase))
            {
                enable = false;
            }
            else
            {
                throw new ManagementException("Method not found: " + className + "." + methodName);
            }
            Dictionary<string, string> state = new Dictionary<string, string>
            {
                { "NetEnabled", enable ? "true" : "false" },
                { "NetConnectionStatus", enable ? "2" : "0" }
            };
            Machine.Update(className, "DeviceID", (string)this["DeviceID"], state);
            foreach (KeyValuePair<string, string> value in state)
            {
                properties[value.Key] = value.Value;
            }
            return 0u;
        }
    }

    /// <summary>
    /// Unlike the real collection, this one has no Count and is not IDisposable.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> instances;

        internal ManagementObjectCollection(List<ManagementObject> instances)
        {
            this.instances = instances;
        }

        public IEnumerator GetEnumerator()
        {
            return instances.GetEnumerator();
        }
    }

    public class ManagementClass
    {
        private readonly string className;

        public ManagementClass(string className)
        {
            this.className = className;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(Machine.Instances(className, o => true));
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            WqlQuery query = new WqlQuery(queryString);
            return new ManagementObjectCollection(Machine.Instances(query.ClassName, query.Matches));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A parsed WQL SELECT; Matches evaluates its WHERE clause on an instance. String compares
    /// ignore case, as WMI's do; a null property matches no comparison.
    /// </summary>
    internal class WqlQuery
    {
        private readonly List<string> tokens = new List<string>();
        private int position;
        private readonly Func<ManagementObject, bool> where = o => true;

        public string ClassName { get; private set; }

        public WqlQuery(string query)
        {
            Tokenize(query);
            Expect("SELECT");
            // The select list is skipped, so every attribute stays readable. Real WMI gives only
            // the selected properties.
            while (!IsNext("FROM"))
            {
                Next();
            }
            Expect("FROM");
            ClassName = Next();
            if (IsNext("WHERE"))
            {
                Next();
                where = ParseOr();
            }
            if (position < tokens.Count)
            {
                throw new ManagementException("Invalid query: " + query);
            }
        }

        public bool Matches(ManagementObject instance)
        {
            return where(instance);
        }

        private void Tokenize(string query)
        {
            int i = 0;
            while (i < query.Length)
            {
                char c = query[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '\'' || c == '"')
                {
                    StringBuilder text = new StringBuilder("'");
                    for (i++; i < query.Length && query[i] != c; i++)
                    {
                        if (query[i] == '\\' && i + 1 < query.Length)
                        {
                            i++;
                        }
                        text.Append(query[i]);
                    }
                    i++;
                    tokens.Add(text.ToString());
                }
                else if ("!<>=".IndexOf(c) >= 0)
                {
                    int length = i + 1 < query.Length && "=>".IndexOf(query[i + 1]) >= 0 && c != '=' ? 2 : 1;
                    tokens.Add(query.Substring(i, length));
                    i += length;
                }
                else if ("(),*".IndexOf(c) >= 0)
                {
                    tokens.Add(c.ToString());
                    i++;
                }
                else
                {
                    int start = i;
                    while (i < query.Length && (char.IsLetterOrDigit(query[i]) || query[i] == '_' || query[i] == '.'))
                    {
                        i++;
                    }
                    if (i == start)
                    {
                        throw new ManagementException("Invalid query character: " + c);
                    }
                    tokens.Add(query.Substring(start, i - start));
                }
            }
        }

        private bool IsNext(string keyword)
        {
            return position < tokens.Count && tokens[position].Equals(keyword, StringComparison.OrdinalIgnoreCase);
        }

        private string Next()
        {
            if (position >= tokens.Count)
            {
                throw new ManagementException("Invalid query: unexpected end");
            }
            return tokens[position++];
        }

        private void Expect(string keyword)
        {
            if (!Next().Equals(keyword, StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException("Invalid query: " + keyword + " expected");
            }
        }

        private Func<ManagementObject, bool> ParseOr()
        {
            Func<ManagementObject, bool> left = ParseAnd();
            while (IsNext("OR"))
            {
                Next();
                Func<ManagementObject, bool> first = left, second = ParseAnd();
                left = o => first(o) || second(o);
            }
            return left;
        }

        private Func<ManagementObject, bool> ParseAnd()
        {
            Func<ManagementObject, bool> left = ParseNot();
            while (IsNext("AND"))
            {
                Next();
                Func<ManagementObject, bool> first = left, second = ParseNot();
                left = o => first(o) && second(o);
            }
            return left;
        }

        private Func<ManagementObject, bool> ParseNot()
        {
            if (IsNext("NOT"))
            {
                Next();
                Func<ManagementObject, bool> operand = ParseNot();
                return o => !operand(o);
            }
            if (IsNext("("))
            {
                Next();
                Func<ManagementObject, bool> inner = ParseOr();
                Expect(")");
                return inner;
            }
            return ParseComparison();
        }

        private Func<ManagementObject, bool> ParseComparison()
        {
            string property = Next();
            if (IsNext("IS"))
            {
                Next();
                bool not = IsNext("NOT");
                if (not)
                {
                    Next();
                }
                Expect("NULL");
                return o => (o[property] == null) != not;
            }
            bool negate = IsNext("NOT");
            if (negate)
            {
                Next();
            }
            string op = Next().ToUpperInvariant();
            string literal = Next();
            string value = literal.StartsWith("'") ? literal.Substring(1) : literal;
            if (op == "LIKE")
            {
                // Only % and _ are wildcards here. Regex.Escape makes [ literal, whereas WQL's
                // LIKE also accepts [ ] character sets.
                Regex pattern = new Regex("^" + Regex.Escape(value).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return o => o[property] != null && pattern.IsMatch((string)o[property]) != negate;
            }
            if (op == "=")
            {
                return o => o[property] != null && string.Equals((string)o[property], value, StringComparison.OrdinalIgnoreCase);
            }
            if (op == "!=" || op == "<>")
            {
                return o => o[property] != null && !string.Equals((string)o[property], value, StringComparison.OrdinalIgnoreCase);
            }
            // WQL's <, >, <= and >= are tokenized but end here, whereas real WMI evaluates them.
            throw new ManagementException("Invalid query operator: " + op);
        }
    }
}
