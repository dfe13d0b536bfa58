// Stand-in for Visual Studio's solution (EnvDTE Solution/Projects): a list of projects kept as a small XML file on
// disk (<Solution><Project Path="relative\path"/></Solution>), written by SaveAs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using EnvDTE;

namespace VSStandIn
{
    public partial class VsSolution
    {
        public readonly Dte Owner;
        public readonly List<VsProject> ProjectList = new List<VsProject>();
        string fileName = "";

        public VsSolution(Dte owner)
        {
            Owner = owner;
        }

        public string FileName
        {
            get { return fileName; }
        }

        public string FullName
        {
            get { return fileName; }
        }

        public bool IsOpen
        {
            get { return fileName.Length > 0; }
        }

        public VsProjects Projects
        {
            get { return new VsProjects(this); }
        }

        public string get_TemplatePath(string projectType)
        {
            return Owner.TemplateDir(projectType);
        }

        public void Create(string destination, string name)
        {
            ProjectList.Clear();
            fileName = Path.Combine(Path.GetFullPath(destination), name + ".sln");
        }

        public void Open(string file)
        {
            ProjectList.Clear();
            fileName = Path.GetFullPath(file);
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("Project"))
                ProjectList.Add(VsProject.Load(this, Path.Combine(Path.GetDirectoryName(fileName), e.GetAttribute("Path"))));
        }

        public void SaveAs(string file)
        {
            fileName = Path.GetFullPath(file);
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Solution");
            doc.AppendChild(root);
            foreach (VsProject p in ProjectList)
            {
                XmlElement e = doc.CreateElement("Project");
                e.SetAttribute("Name", p.Name);
                e.SetAttribute("Path", p.UniqueName);
                root.AppendChild(e);
            }
            doc.Save(fileName);
        }

        /// <summary>Creates a project from an empty-project .vsz, as Visual Studio's AddFromTemplate does.</summary>
        public VsProject AddFromTemplate(string fileName, string destination, string projectName, bool exclusive)
        {
            object[] ctx = { "{0F90E1D0-4999-11D1-B6D1-00A0C90F2744}", projectName, destination, Owner.InstallDir, exclusive, "", false };
            Owner.LaunchWizard(fileName, ref ctx);
            return ProjectList[ProjectList.Count - 1];
        }

        public VsProject AddFromFile(string fileName, bool exclusive)
        {
            // The exclusive argument is ignored and the project always joins the open solution,
            // whereas Visual Studio with true closes the solution first.
            VsProject p = VsProject.Load(this, fileName);
            ProjectList.Add(p);
            return p;
        }

        /// <summary>A new, empty project of the given kind in dir, added to the solution (not yet saved).</summary>
        public VsProject NewProject(string name, string dir, string kind)
        {
            Directory.CreateDirectory(dir);
            VsProject p = new VsProject(this, Path.Combine(Path.GetFullPath(dir), name + Dte.LanguageRow(kind, 3)), name, kind.ToUpperInvariant());
            ProjectList.Add(p);
            return p;
        }
    }

    public class VsProjects
    {
        readonly VsSolution solution;

        public VsProjects(VsSolution solution)
        {
            this.solution = solution;
        }

        public int Count
        {
            get { return solution.ProjectList.Count; }
        }

        public VsProject Item(object index)
        {
            // A name that matches no project gives null here, unlike Visual Studio, which throws;
            // Run relies on this null to create the project.
            if (index is string)
                return solution.ProjectList.Find(p => p.Name == (string)index || p.UniqueName == (string)index);
            return solution.ProjectList[Convert.ToInt32(index) - 1];
        }

        public DTE DTE
        {
            get { return solution.Owner.AsDTE; }
        }

        public VsSolution Parent
        {
            get { return solution; }
        }
    }
}
