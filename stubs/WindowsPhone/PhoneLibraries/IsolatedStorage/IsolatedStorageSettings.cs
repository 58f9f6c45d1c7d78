// Stand-in for Silverlight's System.IO.IsolatedStorage.IsolatedStorageSettings: the app's settings, kept in the
// file "__ApplicationSettings" of the phone folder's isolated storage. Each value is written with the
// DataContractSerializer of its own type, beside that type's assembly-qualified name; Save writes the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;
using PhoneStandIn;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static readonly object instanceLock = new object();
        private static IsolatedStorageSettings applicationSettings;

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly string file;

        private IsolatedStorageSettings(string file)
        {
            this.file = file;
            Load();
        }

        /// <summary>One per run of the app, read from the phone folder on first use.</summary>
        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (instanceLock)
                {
                    if (applicationSettings == null)
                    {
                        applicationSettings = new IsolatedStorageSettings(Path.Combine(PhoneFolder.IsolatedStore, FileName));
                    }
                    return applicationSettings;
                }
            }
        }

        public object this[string key]
        {
            get { lock (values) { return values[key]; } }
            set { lock (values) { values[key] = value; } }
        }

        public bool Contains(string key)
        {
            lock (values)
            {
                return values.ContainsKey(key);
            }
        }

        public void Add(string key, object value)
        {
            lock (values)
            {
                values.Add(key, value);
            }
        }

        public bool Remove(string key)
        {
            lock (values)
            {
                return values.Remove(key);
            }
        }

        public void Save()
        {
            lock (values)
            {
                XElement root = new XElement("ApplicationSettings");
                foreach (KeyValuePair<string, object> pair in values)
                {
                    XElement setting = new XElement("Setting", new XAttribute("key", pair.Key));
                    if (pair.Value != null)
                    {
                        Type type = pair.Value.GetType();
                        StringWriter text = new StringWriter();
                        using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                        {
                            new DataContractSerializer(type).WriteObject(writer, pair.Value);
                        }
                        setting.Add(new XAttribute("type", type.AssemblyQualifiedName), text.ToString());
                    }
                    root.Add(setting);
                }
                string temp = file + ".tmp";
                root.Save(temp);
                File.Move(temp, file, true);
            }
        }

        private void Load()
        {
            if (!File.Exists(file))
            {
                return;
            }
            foreach (XElement setting in XElement.Load(file).Elements("Setting"))
            {
                string key = (string)setting.Attribute("key");
                string typeName = (string)setting.Attribute("type");
                try
                {
                    object value = null;
                    if (typeName != null)
                    {
                        Type type = Type.GetType(typeName, FindAssembly, null, true);
                        using (XmlReader reader = XmlReader.Create(new StringReader(setting.Value)))
                        {
                            value = new DataContractSerializer(type).ReadObject(reader);
                        }
                    }
                    values[key] = value;
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("IsolatedStorageSettings: cannot read setting " + key + ": " + e.Message);
                }
            }
        }

        /// <summary>An assembly already loaded with that name, this stand-in's load context first (a host may load the app more than once), else the usual load.</summary>
        private static Assembly FindAssembly(AssemblyName name)
        {
            foreach (Assembly assembly in AssemblyLoadContext.GetLoadContext(typeof(IsolatedStorageSettings).Assembly).Assemblies.Concat(AppDomain.CurrentDomain.GetAssemblies()))
            {
                if (assembly.GetName().Name == name.Name)
                {
                    return assembly;
                }
            }
            return Assembly.Load(name);
        }
    }
}
