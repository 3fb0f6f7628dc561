// Stand-in for SharePoint: the farm, its web service and web applications, held in memory.
// Update and ApplyWebConfigModifications write no file: Update saves the modifications as they
// stand, and applying copies the saved ones into each web application's
// AppliedWebConfigModifications, what its web.config would hold.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        /// <summary>
        /// Settable here so each DemoFarm installs its own farm. In SharePoint, SPFarm.Local has no
        /// setter and returns the farm the server belongs to.
        /// </summary>
        public static SPFarm Local { get; set; }

        public SPFarm()
        {
            Services = new SPServiceCollection();
        }

        public SPServiceCollection Services { get; private set; }
    }

    public class SPServiceCollection : List<object>
    {
        public T GetValue<T>()
        {
            return this.OfType<T>().FirstOrDefault();
        }
    }

    public class SPWebService
    {
        public SPWebService(SPFarm farm)
        {
            Farm = farm;
            farm.Services.Add(this);
            WebConfigModifications = new Collection<SPWebConfigModification>();
            WebApplications = new List<SPWebApplication>();
        }

        /// <summary>The web service of the local farm.</summary>
        public static SPWebService ContentService
        {
            get { return SPFarm.Local.Services.GetValue<SPWebService>(); }
        }

        public SPFarm Farm { get; private set; }
        /// <summary>Modifications for every web application of the service.</summary>
        public Collection<SPWebConfigModification> WebConfigModifications { get; private set; }
        public List<SPWebApplication> WebApplications { get; private set; }
        public int UpdateCount { get; private set; }
        private List<SPWebConfigModification> saved = new List<SPWebConfigModification>();

        public void Update()
        {
            UpdateCount++;
            saved = WebConfigModifications.ToList();
        }

        /// <summary>Writes the modifications saved by the last Update of the service and of each web application.</summary>
        public void ApplyWebConfigModifications()
        {
            foreach (SPWebApplication webApp in WebApplications)
            {
                webApp.AppliedWebConfigModifications = saved.Concat(webApp.SavedWebConfigModifications).ToList();
            }
        }
    }

    public class SPWebApplication
    {
        public SPWebApplication(SPWebService webService, string name)
        {
            WebService = webService;
            Name = name;
            webService.WebApplications.Add(this);
            WebConfigModifications = new Collection<SPWebConfigModification>();
            AppliedWebConfigModifications = new List<SPWebConfigModification>();
            SavedWebConfigModifications = new List<SPWebConfigModification>();
            IisSettings = new Dictionary<SPUrlZone, SPIisSettings>();
        }

        public string Name { get; private set; }
        public SPWebService WebService { get; private set; }
        public SPFarm Farm
        {
            get { return WebService.Farm; }
        }
        public Collection<SPWebConfigModification> WebConfigModifications { get; private set; }
        /// <summary>What the web.config of this web application holds since the last apply.</summary>
        public List<SPWebConfigModification> AppliedWebConfigModifications { get; internal set; }
        internal List<SPWebConfigModification> SavedWebConfigModifications { get; private set; }
        public Dictionary<SPUrlZone, SPIisSettings> IisSettings { get; private set; }
        public int UpdateCount { get; private set; }

        public void Update()
        {
            UpdateCount++;
            SavedWebConfigModifications = WebConfigModifications.ToList();
        }
    }

    public enum SPUrlZone
    {
        Default,
        Intranet,
        Internet,
        Custom,
        Extranet
    }

    public class SPIisSettings
    {
        public SPIisSettings(string path)
        {
            Path = new DirectoryInfo(path);
        }

        /// <summary>The zone's folder of the web application's files.</summary>
        public DirectoryInfo Path { get; private set; }
    }

    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            EnsureChildNode,
            EnsureAttribute,
            EnsureSection
        }

        public SPWebConfigModification()
        {
        }

        public SPWebConfigModification(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; set; }
        public string Path { get; set; }
        public string Owner { get; set; }
        public uint Sequence { get; set; }
        public SPWebConfigModificationType Type { get; set; }
        public string Value { get; set; }

        public override bool Equals(object obj)
        {
            SPWebConfigModification other = obj as SPWebConfigModification;
            return other != null && other.Name == Name && other.Path == Path && other.Owner == Owner
                && other.Sequence == Sequence && other.Type == Type && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode();
        }
    }
}
