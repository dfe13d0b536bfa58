using System;
using System.IO;

namespace ObroVik.Wizard
{
    /// <summary>
    /// How the package assembly is found: by its CodeBase path or by its assembly name.
    /// </summary>
    public enum RegistrationMethod
    {
        Default = 0,
        CodeBase = 1,
        Assembly = 2
    }

    /// <summary>
    /// Base of the attributes that write the package's keys under the registry root. Each one
    /// writes its part in Register and removes it in Unregister, through the context.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public abstract class ADXVSPackageRegistrationAttribute : Attribute
    {
        public abstract class Key
        {
            public abstract void Close();
            public abstract Key CreateSubkey(string name);
            public abstract void SetValue(string valueName, object value);
        }

        public abstract class ADXRegistrationContext
        {
            public abstract string ComponentPath { get; }
            public abstract Type ComponentType { get; }
            public abstract string InprocServerPath { get; }
            public abstract string CodeBase { get; }
            public abstract RegistrationMethod RegistrationMethod { get; }
            public abstract TextWriter Log { get; }
            public abstract Key CreateKey(string name);
            public abstract void RemoveKey(string name);
            public abstract void RemoveValue(string name, string valuename);
            public abstract string EscapePath(string path);
            public abstract string ComponentShortName { get; }
        }

        public virtual void Register(ADXRegistrationContext context)
        {
        }

        public virtual void Unregister(ADXRegistrationContext context)
        {
        }

        /// <summary>
        /// Packages\{package guid}, the key the package and its load key share.
        /// </summary>
        internal static string PackageKeyName(ADXRegistrationContext context)
        {
            return @"Packages\" + context.ComponentType.GUID.ToString("B");
        }
    }

    /// <summary>
    /// The registry root (under HKLM) the package registers under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class ADXDefaultRegistryRootAttribute : Attribute
    {
        string root;

        public ADXDefaultRegistryRootAttribute(string root)
        {
            this.root = root;
        }

        public string Root
        {
            get { return this.root; }
        }
    }

    /// <summary>
    /// Packages\{guid}: the package class, its server and where its assembly is.
    /// </summary>
    public sealed class ADXPackageRegistrationAttribute : ADXVSPackageRegistrationAttribute
    {
        public override void Register(ADXRegistrationContext context)
        {
            Key key = context.CreateKey(PackageKeyName(context));
            key.SetValue(string.Empty, context.ComponentType.FullName);
            key.SetValue("InprocServer32", context.InprocServerPath);
            key.SetValue("Class", context.ComponentType.FullName);
            if (context.RegistrationMethod == RegistrationMethod.CodeBase)
                key.SetValue("CodeBase", context.CodeBase);
            else if (context.RegistrationMethod == RegistrationMethod.Assembly)
                key.SetValue("Assembly", context.ComponentType.Assembly.FullName);
            key.Close();
        }

        public override void Unregister(ADXRegistrationContext context)
        {
            context.RemoveKey(PackageKeyName(context));
        }
    }

    /// <summary>
    /// The package load key values, read by the shell to check the package's licence key (string
    /// resource resId of the resource library).
    /// </summary>
    public sealed class ADXRegisterLoadKeyAttribute : ADXVSPackageRegistrationAttribute
    {
        string minEdition, productVersion, productName, companyName;
        short resId;

        public ADXRegisterLoadKeyAttribute(string minEdition, string productVersion, string productName, string companyName, short resId)
        {
            this.minEdition = minEdition;
            this.productVersion = productVersion;
            this.productName = productName;
            this.companyName = companyName;
            this.resId = resId;
        }

        public override void Register(ADXRegistrationContext context)
        {
            Key key = context.CreateKey(PackageKeyName(context));
            key.SetValue("ID", this.resId);
            key.SetValue("MinEdition", this.minEdition);
            key.SetValue("ProductVersion", this.productVersion);
            key.SetValue("ProductName", this.productName);
            key.SetValue("CompanyName", this.companyName);
            key.Close();
        }

        public override void Unregister(ADXRegistrationContext context)
        {
            foreach (string name in new string[] { "ID", "MinEdition", "ProductVersion", "ProductName", "CompanyName" })
                context.RemoveValue(PackageKeyName(context), name);
        }
    }

    /// <summary>
    /// InstalledProducts\(short name): the about box entry; with UseInterface the shell asks the
    /// package's IVsInstalledProduct for its strings.
    /// </summary>
    public sealed class ADXInstalledProductRegistrationAttribute : ADXVSPackageRegistrationAttribute
    {
        bool useInterface;

        public bool UseInterface
        {
            get { return this.useInterface; }
            set { this.useInterface = value; }
        }

        public override void Register(ADXRegistrationContext context)
        {
            Key key = context.CreateKey(@"InstalledProducts\" + context.ComponentShortName);
            key.SetValue("Package", context.ComponentType.GUID.ToString("B"));
            if (this.useInterface)
                key.SetValue("UseInterface", 1);
            key.Close();
        }

        public override void Unregister(ADXRegistrationContext context)
        {
            context.RemoveKey(@"InstalledProducts\" + context.ComponentShortName);
        }
    }

    /// <summary>
    /// Menus: {guid} = ", resourceID, version", the CTMENU resource the shell merges.
    /// </summary>
    public sealed class ADXProvideMenuResourceAttribute : ADXVSPackageRegistrationAttribute
    {
        short resourceID;
        int version;

        public ADXProvideMenuResourceAttribute(short resourceID, int version)
        {
            this.resourceID = resourceID;
            this.version = version;
        }

        public override void Register(ADXRegistrationContext context)
        {
            Key key = context.CreateKey("Menus");
            key.SetValue(context.ComponentType.GUID.ToString("B"), ", " + this.resourceID.ToString() + ", " + this.version.ToString());
            key.Close();
        }

        public override void Unregister(ADXRegistrationContext context)
        {
            context.RemoveValue("Menus", context.ComponentType.GUID.ToString("B"));
        }
    }

    /// <summary>
    /// AutoLoadPackages\{context}: {guid} = 0, so the shell loads the package in that UI context.
    /// </summary>
    public sealed class ADXRegisterAutoLoadAttribute : ADXVSPackageRegistrationAttribute
    {
        Guid loadGuid;

        public ADXRegisterAutoLoadAttribute(string guid)
        {
            this.loadGuid = new Guid(guid);
        }

        public override void Register(ADXRegistrationContext context)
        {
            Key key = context.CreateKey(@"AutoLoadPackages\" + this.loadGuid.ToString("B"));
            key.SetValue(context.ComponentType.GUID.ToString("B"), 0);
            key.Close();
        }

        public override void Unregister(ADXRegistrationContext context)
        {
            context.RemoveValue(@"AutoLoadPackages\" + this.loadGuid.ToString("B"), context.ComponentType.GUID.ToString("B"));
        }
    }
}
