// Stand-in for the SCCM SMS Provider client library: an in-memory site for each server name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Microsoft.ConfigurationManagement.ManagementProvider
{
    public class IResultObject : IEnumerable
    {
        internal List<IResultObject> Site;
        internal string ClassName;
        internal IResultObject Stored;
        internal List<IResultObject> Instances;
        Dictionary<string, object> properties = new(StringComparer.OrdinalIgnoreCase);

        public ResultProperty this[string name] => new ResultProperty(properties, name);

        public IEnumerator GetEnumerator() => Instances.GetEnumerator();

        public void Put()
        {
            if (Stored == null)
            {
                Stored = new IResultObject { ClassName = ClassName };
                Site.Add(Stored);
            }
            Stored.properties = new(properties, StringComparer.OrdinalIgnoreCase);
        }

        public void Get() => properties = new(Stored.properties, StringComparer.OrdinalIgnoreCase);

        public List<IResultObject> GetArrayItems(string name) =>
            properties.TryGetValue(name, out object items) ? [.. (List<IResultObject>)items] : [];

        public void SetArrayItems(string name, List<IResultObject> items) => properties[name] = new List<IResultObject>(items);
    }

    public class ResultProperty(Dictionary<string, object> properties, string name)
    {
        public string StringValue { get => Convert.ToString(properties.GetValueOrDefault(name)); set => properties[name] = value; }
        public int IntegerValue { get => (int)properties[name]; set => properties[name] = value; }
        public bool BooleanValue { get => (bool)properties[name]; set => properties[name] = value; }
    }
}

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine
{
    public class WqlConnectionManager
    {
        static readonly Dictionary<string, List<IResultObject>> sites = [];
        List<IResultObject> site;

        public WqlConnectionManager QueryProcessor => this;

        /// <summary>
        /// Unlike the real WqlConnectionManager, which connects to the named SMS Provider, this
        /// stub ignores userName and password and never fails; each server name gets one in-memory
        /// site.
        /// </summary>
        public void Connect(string server, string userName, string password)
        {
            if (!sites.TryGetValue(server, out site))
            {
                sites[server] = site = [];
            }
        }

        public IResultObject ExecuteQuery(string query)
        {
            // Only SELECT * FROM a class with at most one WHERE property = 'value' test works
            // here; other WQL, which the real provider runs, throws ArgumentException.
            Match match = Regex.Match(query, @"^SELECT \* FROM (\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'((?:[^'\\]|\\.)*)')?$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new ArgumentException("Unsupported query: " + query);
            }
            string property = match.Groups[2].Value;
            string value = Regex.Replace(match.Groups[3].Value, @"\\(.)", "$1");
            List<IResultObject> instances = [];
            foreach (IResultObject stored in site)
            {
                if (string.Equals(stored.ClassName, match.Groups[1].Value, StringComparison.OrdinalIgnoreCase)
                    && (property == "" || string.Equals(stored[property].StringValue, value, StringComparison.OrdinalIgnoreCase)))
                {
                    IResultObject copy = new IResultObject { Site = site, ClassName = stored.ClassName, Stored = stored };
                    copy.Get();
                    instances.Add(copy);
                }
            }
            return new IResultObject { Instances = instances };
        }

        public IResultObject CreateInstance(string className) => new IResultObject { Site = site, ClassName = className };
        public IResultObject CreateEmbeddedObjectInstance(string className) => CreateInstance(className);
        public void Close() => site = null;
        public void Dispose() => Close();
    }
}
