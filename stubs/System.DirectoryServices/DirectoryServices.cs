// Stand-in for the System.DirectoryServices assembly for the IIS metabase through ADSI (IIS://localhost/...), which
// Mono does not implement (its DirectoryEntry speaks LDAP only). It is not part of the product: put first on
// MONO_PATH, it keeps the metabase in metabase.xml beside the registry (MONO_REGISTRY_PATH's folder), seeded from
// metabase.xml here: an element is an entry (its class, its Name), its other attributes are the entry's properties,
// which the entries below inherit. Changes are made in this process's copy and written to the file by CommitChanges,
// SetInfo, Start, Stop and the removals. As in ADSI, the constructor does not bind: RefreshCache of a path that names
// no entry throws (GenerateFtpInstanceId takes the first such FTP site id), Find of a missing entry throws DirectoryNotFoundException
// and Add of an existing name the COMException of ERROR_ALREADY_EXISTS. A whole number is read back as an Int32.
// Only the members the code calls are here.
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        private static XmlDocument metabase;

        internal readonly XmlElement element;

        /// <summary>
        /// element stays null for a path that names no entry; RefreshCache then throws.
        /// </summary>
        public DirectoryEntry(string path)
        {
            element = Metabase().DocumentElement;
            foreach (string name in path.Substring("IIS://localhost/".Length).Split('/'))
            {
                element = element == null ? null : Child(element, name, null);
            }
        }

        internal DirectoryEntry(XmlElement element)
        {
            this.element = element;
        }

        public string Name
        {
            get { return element.GetAttribute("Name"); }
        }

        public string SchemaClassName
        {
            get { return element.LocalName; }
        }

        public DirectoryEntries Children
        {
            get { return new DirectoryEntries(element); }
        }

        public PropertyCollection Properties
        {
            get { return new PropertyCollection(element); }
        }

        /// <summary>
        /// The ADSI methods the code calls: Create and Delete of a child (class, name), Put of a property, SetInfo,
        /// Start and Stop of a site (its ServerState), AppCreate (the entry becomes an application).
        /// </summary>
        public object Invoke(string methodName, params object[] args)
        {
            switch (methodName)
            {
                case "Create":
                    return Children.Add(args[1].ToString(), (string)args[0]);
                case "Delete":
                    Children.Remove(Children.Find(args[1].ToString(), (string)args[0]));
                    break;
                case "Put":
                    Properties[(string)args[0]].Value = args[1];
                    break;
                case "Start":
                case "Stop":
                    Properties["ServerState"].Value = methodName == "Start" ? 2 : 4;
                    CommitChanges();
                    break;
                case "AppCreate":
                    string path = "";
                    for (XmlElement e = element; e != e.OwnerDocument.DocumentElement; e = (XmlElement)e.ParentNode)
                    {
                        path = "/" + e.GetAttribute("Name") + path;
                    }
                    Properties["AppRoot"].Value = "/LM" + path;
                    Properties["AppIsolated"].Value = (bool)args[0] ? 0 : 2;
                    break;
                case "SetInfo":
                    CommitChanges();
                    break;
                default:
                    throw new NotImplementedException("IIS stand-in: " + methodName);
            }
            return null;
        }

        public object InvokeGet(string propertyName)
        {
            return Properties[propertyName].Value;
        }

        public void CommitChanges()
        {
            Save();
        }

        /// <summary>
        /// Binds the entry. The properties are read from the metabase itself: there is no cache to refresh.
        /// </summary>
        public void RefreshCache()
        {
            if (element == null)
            {
                throw new COMException("The system cannot find the path specified.", -2147024893);
            }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }

        internal static XmlElement Child(XmlElement parent, string name, string schemaClassName)
        {
            foreach (XmlElement child in parent.SelectNodes("*"))
            {
                if (String.Equals(child.GetAttribute("Name"), name, StringComparison.OrdinalIgnoreCase) &&
                    (schemaClassName == null || child.LocalName == schemaClassName))
                {
                    return child;
                }
            }
            return null;
        }

        internal static void Save()
        {
            Metabase().Save(MetabaseFile());
        }

        private static string MetabaseFile()
        {
            string registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            return Path.Combine(Path.GetDirectoryName(registry), "metabase.xml");
        }

        private static XmlDocument Metabase()
        {
            if (metabase == null)
            {
                metabase = new XmlDocument();
                metabase.Load(MetabaseFile());
            }
            return metabase;
        }
    }

    public class DirectoryEntries : IEnumerable
    {
        private readonly XmlElement container;

        internal DirectoryEntries(XmlElement container)
        {
            this.container = container;
        }

        /// <summary>
        /// The children as they are now: an entry may be removed while they are enumerated.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            ArrayList entries = new ArrayList();
            foreach (XmlElement child in container.SelectNodes("*"))
            {
                entries.Add(new DirectoryEntry(child));
            }
            return entries.GetEnumerator();
        }

        public DirectoryEntry Find(string name, string schemaClassName)
        {
            XmlElement child = DirectoryEntry.Child(container, name, schemaClassName);
            if (child == null)
            {
                throw new DirectoryNotFoundException("The system cannot find the path specified: " + name);
            }
            return new DirectoryEntry(child);
        }

        public DirectoryEntry Add(string name, string schemaClassName)
        {
            if (DirectoryEntry.Child(container, name, null) != null)
            {
                throw new COMException("Cannot create a file when that file already exists.", -2147024713);
            }
            XmlElement child = container.OwnerDocument.CreateElement(schemaClassName);
            child.SetAttribute("Name", name);
            container.AppendChild(child);
            return new DirectoryEntry(child);
        }

        public void Remove(DirectoryEntry entry)
        {
            container.RemoveChild(entry.element);
            DirectoryEntry.Save();
        }
    }

    public class PropertyCollection
    {
        private readonly XmlElement entry;

        internal PropertyCollection(XmlElement entry)
        {
            this.entry = entry;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get { return new PropertyValueCollection(entry, propertyName); }
        }
    }

    public class PropertyValueCollection
    {
        private readonly XmlElement entry;
        private readonly string name;

        internal PropertyValueCollection(XmlElement entry, string name)
        {
            this.entry = entry;
            this.name = name;
        }

        /// <summary>
        /// The value, inherited as in the metabase from the nearest entry above that has one; null if none has.
        /// </summary>
        public object Value
        {
            get
            {
                int number;
                for (XmlElement e = entry; e != null; e = e.ParentNode as XmlElement)
                {
                    if (e.HasAttribute(name))
                    {
                        string value = e.GetAttribute(name);
                        return Int32.TryParse(value, out number) ? (object)number : value;
                    }
                }
                return null;
            }
            set { entry.SetAttribute(name, Convert.ToString(value, CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// The code adds one value to a property that has none: it becomes the property's value.
        /// </summary>
        public int Add(object value)
        {
            Value = value;
            return 0;
        }
    }
}
