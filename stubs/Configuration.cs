// Stand-in for the controller SDK's configuration domain: each <DOMAIN>.cfg file of the
// controller's folder is one domain (format in Controller.cs, CfgFile).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DRAVEVIO.Robotics.Controllers.ConfigurationDomain
{
    public class Configuration
    {
        private readonly string _folder;

        internal Configuration(string folder)
        {
            _folder = folder;
        }

        public DomainCollection Domains
        {
            get
            {
                DomainCollection domains = new DomainCollection();
                domains.AddRange(Directory.GetFiles(_folder, "*.cfg").Select(file => new Domain(file)));
                return domains;
            }
        }
    }

    public class DomainCollection : List<Domain>
    {
        public int IndexOf(string name) => FindIndex(domain => domain.Name == name);
    }

    public class Domain
    {
        private readonly string _file;

        internal Domain(string file)
        {
            _file = file;
        }

        public string Name => Path.GetFileNameWithoutExtension(_file);

        public ConfigTypeCollection Types
        {
            get
            {
                ConfigTypeCollection types = new ConfigTypeCollection();
                types.AddRange(CfgFile.Read(_file).Select(type => new ConfigType(type.Key, type.Value)));
                return types;
            }
        }
    }

    public class ConfigTypeCollection : List<ConfigType>
    {
        public int IndexOf(string name) => FindIndex(type => type.Name == name);
    }

    public class ConfigType
    {
        private readonly List<Dictionary<string, string>> _instances;

        internal ConfigType(string name, List<Dictionary<string, string>> instances)
        {
            Name = name;
            _instances = instances;
        }

        public string Name { get; }

        public Instance[] GetInstances() => _instances.Select(attributes => new Instance(attributes)).ToArray();
    }

    public class Instance
    {
        private readonly Dictionary<string, string> _attributes;

        internal Instance(Dictionary<string, string> attributes)
        {
            _attributes = attributes;
        }

        /// <summary>
        /// The attribute's value, or null when the instance has none of that name.
        /// </summary>
        public object GetAttribute(string name) => _attributes.TryGetValue(name, out string value) ? value : null;
    }
}
