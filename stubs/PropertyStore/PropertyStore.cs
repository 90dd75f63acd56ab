// Stand-in for Lannetra.Components.PropertyStore, the maker's shared property store (not available here).
// Called members only. A store instance is the file "<instanceName>.xml" in the store folder:
//   <properties><property name="DBMigration" type="System.Boolean">true</property></properties>
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Lannetra.Components.PropertyStore
{
    public interface IPropertyValue
    {
        object Value { get; }
    }

    public interface IProperty
    {
        string Name { get; }
        Type PropertyType { get; }
        IPropertyValue GetValue();
    }

    public interface IPropertyStore
    {
        /// <summary>Null if the property is not stored.</summary>
        IProperty GetProperty(string name);
    }

    public static class PropertyStoreFactory
    {
        private static readonly Dictionary<string, IPropertyStore> Instances = new Dictionary<string, IPropertyStore>();

        /// <summary>Opens the instance; if its file is missing, throws ArgumentNullException (no store there).</summary>
        public static IPropertyStore CreateInstance(string instanceName, string folder)
        {
            var file = Path.Combine(folder, instanceName + ".xml");
            if (!File.Exists(file))
            {
                throw new ArgumentNullException(nameof(folder), "PropertyStore file not found: " + file);
            }
            var store = new FilePropertyStore(file);
            lock (Instances) { Instances[instanceName] = store; }
            return store;
        }

        public static void CloseInstance(string instanceName)
        {
            lock (Instances) { Instances.Remove(instanceName); }
        }

        private class FilePropertyStore : IPropertyStore
        {
            private readonly XmlDocument _doc = new XmlDocument();

            public FilePropertyStore(string file)
            {
                _doc.Load(file);
            }

            public IProperty GetProperty(string name)
            {
                foreach (XmlElement element in _doc.SelectNodes("/properties/property"))
                {
                    if (element.GetAttribute("name") == name)
                    {
                        var type = Type.GetType(element.GetAttribute("type"), true);
                        return new Property(name, type, Convert.ChangeType(element.InnerText, type, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
                return null;
            }
        }

        private class Property : IProperty, IPropertyValue
        {
            public Property(string name, Type type, object value)
            {
                Name = name;
                PropertyType = type;
                Value = value;
            }

            public string Name { get; }
            public Type PropertyType { get; }
            public object Value { get; }
            public IPropertyValue GetValue() => this;
        }
    }
}
