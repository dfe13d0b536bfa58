// Stand-in for Visual Studio's projects and their items (EnvDTE Project, ProjectItems, ProjectItem, Properties,
// ConfigurationManager). A project is a small XML file on disk: its name, kind and properties, its items (files),
// references, its configurations (an Oxygene project's as MSBuild PropertyGroups, which the package parses) and, for
// C++, the VC configurations, tools and filters; Save writes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using EnvDTE;

namespace VSStandIn
{
    public partial class VsProject
    {
        public readonly VsSolution Solution;
        public string FullName { get; set; }
        public string Name { get; set; }
        public string Kind { get; private set; }
        public readonly List<VsProjectItem> Items = new List<VsProjectItem>();
        public VsProperties Properties { get; private set; }
        public readonly object LanguageObject;   // LangProject, or VCProject for C++
        public VsConfigurationManager ConfigurationManager { get; private set; }
        readonly VsProjectItems rootItems;

        public VsProject(VsSolution solution, string fullName, string name, string kind)
        {
            Solution = solution;
            FullName = fullName;
            Name = name;
            Kind = kind;
            rootItems = new VsProjectItems(this, null);
            Properties = new VsProperties();
            Properties.Set("FullPath", Path.GetDirectoryName(fullName) + Path.DirectorySeparatorChar);
            Properties.Set("AssemblyName", name);
            Properties.Set("OutputFileName", name + ".dll");
            if (IsVC)
                LanguageObject = new VCProject(this);
            else
            {
                Properties.Set("DefaultNamespace", name);
                LanguageObject = new LangProject(this);
            }
            ConfigurationManager = new VsConfigurationManager(this);
        }

        public bool IsVC
        {
            get { return Kind == Dte.VCKind; }
        }

        public string Directory
        {
            get { return Path.GetDirectoryName(FullName); }
        }

        // ---- members the wizard calls ----

        public string UniqueName
        {
            get { return Relative(Path.GetDirectoryName(Solution.FileName), FullName); }
        }

        public DTE DTE
        {
            get { return Solution.Owner.AsDTE; }
        }

        public object Object
        {
            get { return LanguageObject; }
        }

        public VsProjectItems ProjectItems
        {
            get { return rootItems; }
        }

        public void Save(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
                FullName = Path.GetFullPath(fileName);
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Project");
            doc.AppendChild(root);
            root.SetAttribute("Name", Name);
            root.SetAttribute("Kind", Kind);
            foreach (VsProperty p in Properties.List)
                Add(root, "Property", null).SetAttribute(p.Name, Convert.ToString(p.Value));
            foreach (VsProjectItem item in Items)
            {
                XmlElement e = Add(root, "Item", null);
                e.SetAttribute("Include", Relative(Directory, item.Path));
                if (item.Filter != null)
                    e.SetAttribute("Filter", item.Filter);
                if (item.File != null)
                    item.File.Write(e);
            }
            foreach (VsConfiguration c in ConfigurationManager.List)
            {
                // an Oxygene project file is an MSBuild file: a configuration's settings are the elements of its PropertyGroup
                if (Kind == Dte.ChromeKind)
                {
                    XmlElement g = Add(root, "PropertyGroup", null);
                    g.SetAttribute("Condition", " '$(Configuration)' == '" + c.ConfigurationName + "' ");
                    foreach (VsProperty p in c.Properties.List)
                        Add(g, p.Name, null).InnerText = Convert.ToString(p.Value);
                    continue;
                }
                XmlElement e = Add(root, "Configuration", c.ConfigurationName);
                foreach (VsProperty p in c.Properties.List)
                    e.SetAttribute(p.Name, Convert.ToString(p.Value));
            }
            if (IsVC)
                ((VCProject)LanguageObject).Write(root);
            else
                ((LangProject)LanguageObject).Write(root);
            doc.Save(FullName);
        }

        // ---- file format ----

        public static VsProject Load(VsSolution solution, string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            XmlElement root = doc.DocumentElement;
            VsProject p = new VsProject(solution, Path.GetFullPath(fileName), root.GetAttribute("Name"), root.GetAttribute("Kind"));
            foreach (XmlElement e in root.SelectNodes("Property"))
                p.Properties.Set(e.Attributes[0].Name, e.Attributes[0].Value);
            foreach (XmlElement e in root.SelectNodes("Configuration"))
                foreach (XmlAttribute a in e.Attributes)
                    if (a.Name != "Name")
                        p.ConfigurationManager.Get(e.GetAttribute("Name")).Properties.Set(a.Name, a.Value == "True" || a.Value == "False" ? (object)(a.Value == "True") : a.Value);
            foreach (XmlElement e in root.SelectNodes("PropertyGroup"))
                foreach (XmlElement v in e.SelectNodes("*"))
                    p.ConfigurationManager.Get(e.GetAttribute("Condition").Split('\'')[3]).Properties.Set(v.Name, v.InnerText == "True" || v.InnerText == "False" ? (object)(v.InnerText == "True") : v.InnerText);
            if (p.IsVC)
                ((VCProject)p.LanguageObject).Read(root);
            else
                ((LangProject)p.LanguageObject).Read(root);
            foreach (XmlElement e in root.SelectNodes("Item"))
            {
                VsProjectItem item = p.AddItem(Path.Combine(p.Directory, e.GetAttribute("Include")), e.HasAttribute("Filter") ? e.GetAttribute("Filter") : null);
                if (item.File != null)
                    item.File.Read(e);
            }
            return p;
        }

        public VsProjectItem AddItem(string path, string filter)
        {
            path = Path.GetFullPath(path);
            VsProjectItem item = Items.Find(i => string.Equals(i.Path, path, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                item = new VsProjectItem(this, path, filter);
                Items.Add(item);
            }
            return item;
        }

        internal static XmlElement Add(XmlElement parent, string tag, string name)
        {
            XmlElement e = parent.OwnerDocument.CreateElement(tag);
            if (name != null)
                e.SetAttribute("Name", name);
            parent.AppendChild(e);
            return e;
        }

        /// <summary>Writes the public settable properties that have a value as attributes.</summary>
        internal static void Write(XmlElement e, object o)
        {
            foreach (PropertyInfo pi in o.GetType().GetProperties())
                if (pi.CanWrite && pi.GetIndexParameters().Length == 0 && pi.GetValue(o, null) != null)
                    e.SetAttribute(pi.Name, Convert.ToString(pi.GetValue(o, null)));
        }

        internal static void Read(XmlElement e, object o)
        {
            foreach (XmlAttribute a in e.Attributes)
            {
                PropertyInfo pi = o.GetType().GetProperty(a.Name);
                if (pi == null || !pi.CanWrite)
                    continue;
                bool b;
                int n;
                object v = a.Value;
                if (bool.TryParse(a.Value, out b)) v = b;
                else if (int.TryParse(a.Value, out n)) v = n;
                pi.SetValue(o, pi.PropertyType == typeof(string) ? a.Value : v, null);
            }
        }

        internal static string Relative(string baseDir, string path)
        {
            if (string.IsNullOrEmpty(baseDir))
                return path;
            string b = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return path.StartsWith(b, StringComparison.Ordinal) ? path.Substring(b.Length) : path;
        }
    }

    /// <summary>A project's items (Parent is the project), or the empty sub-items of a file (Parent is the file).</summary>
    public class VsProjectItems
    {
        readonly VsProject project;
        readonly VsProjectItem owner;

        public VsProjectItems(VsProject project, VsProjectItem owner)
        {
            this.project = project;
            this.owner = owner;
        }

        public int Count
        {
            // A file's sub-item collection is always empty in this stub, with Count 0 and Item
            // throwing, whereas in Visual Studio a file item can hold dependent files.
            get { return owner == null ? project.Items.Count : 0; }
        }

        public VsProjectItem Item(object index)
        {
            if (owner != null)
                throw new ArgumentException("No such item.");
            // A name that matches no item gives null here, unlike Visual Studio, which throws an
            // ArgumentException.
            if (index is string)
                return project.Items.Find(i => i.Name == (string)index);
            return project.Items[Convert.ToInt32(index) - 1];
        }

        public object Parent
        {
            get { return owner == null ? (object)Forwarder.Wrap<Project>(project) : Forwarder.Wrap<ProjectItem>(owner); }
        }

        public VsProject ContainingProject
        {
            get { return project; }
        }

        public DTE DTE
        {
            get { return project.DTE; }
        }

        public VsProjectItem AddFromFile(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("The file does not exist.", fileName);
            return project.AddItem(fileName, null);
        }
    }

    public class VsProjectItem
    {
        public readonly VsProject Project;
        public readonly string Path;
        public string Filter;
        public readonly VCFile File;   // the VC file object, for C++ projects
        readonly VsProjectItems subItems;
        VsWindow window;

        public VsProjectItem(VsProject project, string path, string filter)
        {
            Project = project;
            Path = path;
            Filter = filter;
            subItems = new VsProjectItems(project, this);
            if (project.IsVC)
                File = new VCFile(this);
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public VsProjectItems ProjectItems
        {
            get { return subItems; }
        }

        public VsProject ContainingProject
        {
            get { return Project; }
        }

        /// <summary>
        /// The index is ignored and the item's single path is returned for any value.
        /// </summary>
        public string get_FileNames(short index)
        {
            return Path;
        }

        public object Object
        {
            get { return File; }
        }

        /// <summary>
        /// The view kind is ignored, and later calls return the same window created on the first
        /// call.
        /// </summary>
        public VsWindow Open(string viewKind)
        {
            if (window == null)
                window = new VsWindow(Project.Solution.Owner, new VsDocument(this));
            return window;
        }
    }

    public class VsProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class VsProperties
    {
        public readonly List<VsProperty> List = new List<VsProperty>();

        public int Count
        {
            get { return List.Count; }
        }

        public VsProperty Item(object index)
        {
            if (!(index is string))
                return List[Convert.ToInt32(index) - 1];
            VsProperty p = List.Find(x => string.Equals(x.Name, (string)index, StringComparison.OrdinalIgnoreCase));
            if (p == null)
                throw new ArgumentException("No such property: " + index);
            return p;
        }

        public void Set(string name, object value)
        {
            VsProperty p = List.Find(x => x.Name == name);
            if (p == null)
                List.Add(p = new VsProperty { Name = name });
            p.Value = value;
        }
    }

    public class VsConfigurationManager
    {
        readonly VsProject project;
        public readonly List<VsConfiguration> List = new List<VsConfiguration>();

        public VsConfigurationManager(VsProject project)
        {
            this.project = project;
            Get("Debug");
            Get("Release");
        }

        public VsConfiguration Get(string name)
        {
            VsConfiguration c = List.Find(x => x.ConfigurationName == name);
            if (c == null)
            {
                List.Add(c = new VsConfiguration(project, name));
                if (!project.IsVC)
                {
                    c.Properties.Set("OutputPath", @"bin\" + name + @"\");
                    c.Properties.Set("RegisterForComInterop", false);
                }
            }
            return c;
        }

        public int Count
        {
            get { return List.Count; }
        }

        public VsConfiguration Item(object index, string platform)
        {
            // The platform argument is ignored, and a name that matches no configuration gives
            // null here, unlike Visual Studio, which throws.
            return index is string ? List.Find(x => x.ConfigurationName == (string)index) : List[Convert.ToInt32(index) - 1];
        }

        public VsConfiguration ActiveConfiguration
        {
            // The active configuration is always the first in the list, Debug, since the
            // constructor adds it first; in Visual Studio it follows the solution's active
            // configuration.
            get { return List[0]; }
        }
    }

    public class VsConfiguration
    {
        readonly VsProject project;
        public VsProperties Properties { get; private set; }

        public VsConfiguration(VsProject project, string name)
        {
            this.project = project;
            ConfigurationName = name;
            Properties = new VsProperties();
        }

        public string ConfigurationName { get; private set; }

        public string PlatformName
        {
            // The platform is fixed by project kind here rather than taken from the configuration.
            get { return project.IsVC ? "Win32" : "Any CPU"; }
        }

        /// <summary>For C++ the VC configuration of the same name, otherwise null.</summary>
        public object Object
        {
            get { return project.IsVC ? ((VCProject)project.LanguageObject).Configuration(ConfigurationName) : null; }
        }
    }
}
