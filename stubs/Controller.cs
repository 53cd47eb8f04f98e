// Stand-in for the controller SDK, which can't be had here. A controller is a folder on this
// machine (see README.md); every call reads its files anew.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using DRAVEVIO.Robotics.Controllers.ConfigurationDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Controllers
{
    public abstract class SDKControllerBoundBase
    {
        protected SDKControllerBoundBase(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public enum Availability
    {
        Available,
        Busy
    }

    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionChangedEventArgs(bool connected)
        {
            Connected = connected;
        }

        public bool Connected { get; }
    }

    public class UserInfo
    {
        public static UserInfo DefaultUser => new UserInfo();
    }

    public class RobotWare
    {
        private readonly string _folder;

        internal RobotWare(string folder)
        {
            _folder = folder;
        }

        public Version Version => new Version(CfgFile.Identity(_folder)["Version"]);
    }

    /// <summary>
    /// What discovery read of a controller: SYS.cfg type CONTROLLER, at the time of the scan.
    /// </summary>
    public class ControllerInfo
    {
        internal readonly string Folder;

        internal ControllerInfo(string folder)
        {
            Folder = folder;
            Dictionary<string, string> identity = CfgFile.Identity(folder);
            ControllerName = identity["Name"];
            IsVirtual = CfgFile.Flag(identity, "Virtual");
            Availability = CfgFile.Flag(identity, "Busy") ? Availability.Busy : Availability.Available;
            Version = new Version(identity["Version"]);
            SystemId = new Guid(identity["SystemId"]);
        }

        public string ControllerName { get; }

        public string SystemName => Path.GetFileName(Folder);

        public IPAddress IPAddress => IPAddress.Loopback;

        public bool IsVirtual { get; }

        public Availability Availability { get; }

        public Version Version { get; }

        public Guid SystemId { get; }
    }

    public class Controller : IDisposable
    {
        private readonly string _folder;

        public Controller(ControllerInfo info)
        {
            _folder = info.Folder;
            RobotWare = new RobotWare(_folder);
            IOSystem = new IOSystem(_folder);
            Rapid = new Rapid(_folder);
            MotionSystem = new MotionSystem(_folder);
            Configuration = new Configuration(_folder);
            FileSystem = new FileSystem(_folder);
        }

        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        public string Name => CfgFile.Identity(_folder)["Name"];

        public string SystemName => Path.GetFileName(_folder);

        public IPAddress IPAddress => IPAddress.Loopback;

        public bool IsVirtual => CfgFile.Flag(CfgFile.Identity(_folder), "Virtual");

        /// <summary>
        /// Throws when the controller's folder is gone.
        /// </summary>
        public Availability State => CfgFile.Flag(CfgFile.Identity(_folder), "Busy") ? Availability.Busy : Availability.Available;

        public RobotWare RobotWare { get; }

        public IOSystem IOSystem { get; }

        public Rapid Rapid { get; }

        public MotionSystem MotionSystem { get; }

        public Configuration Configuration { get; }

        public FileSystem FileSystem { get; }

        public void Logon(UserInfo user)
        {
            RaiseConnectionChanged(true);
        }

        public void Logoff()
        {
            RaiseConnectionChanged(false);
        }

        /// <summary>
        /// Raised on a thread of its own, as the SDK does; returns once the handlers have run.
        /// </summary>
        private void RaiseConnectionChanged(bool connected)
        {
            Thread thread = new Thread(() => ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(connected)));
            thread.Start();
            thread.Join();
        }

        /// <summary>
        /// Holds no connection of its own: every call reads the folder anew, so nothing is left to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The controller's files are its folder; RemoteDirectory is a path inside it.
    /// </summary>
    public class FileSystem
    {
        private readonly string _folder;

        internal FileSystem(string folder)
        {
            _folder = folder;
        }

        public string LocalDirectory { get; set; }

        public string RemoteDirectory { get; set; }

        private string RemotePath(string fileName) => Path.Combine(_folder, RemoteDirectory, fileName);

        public void PutFile(string localFile, string remoteFile, bool overwrite)
        {
            File.Copy(Path.Combine(LocalDirectory, localFile), RemotePath(remoteFile), overwrite);
        }

        public bool FileExists(string fileName) => File.Exists(RemotePath(fileName));

        public DateTime GetFileCreationTime(string fileName) => File.GetCreationTime(RemotePath(fileName));
    }

    /// <summary>
    /// Reads a configuration domain, a file &lt;DOMAIN&gt;.cfg: '#' starts a comment, "TYPE_NAME:"
    /// starts a type, and each line that starts with '-' is one instance of it, as
    /// -Attr "value", -Attr value or a bare -Flag, which reads as "true".
    /// </summary>
    internal static class CfgFile
    {
        private static readonly Regex Attribute = new Regex("-(\\w+)(?:\\s+(?:\"([^\"]*)\"|([^-\\s]\\S*)))?");

        internal static Dictionary<string, List<Dictionary<string, string>>> Read(string path)
        {
            var types = new Dictionary<string, List<Dictionary<string, string>>>();
            List<Dictionary<string, string>> instances = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Split('#')[0].Trim();
                if (line.EndsWith(":"))
                {
                    types[line.TrimEnd(':')] = instances = new List<Dictionary<string, string>>();
                }
                else if (line.StartsWith("-") && instances != null)
                {
                    instances.Add(Attribute.Matches(line).Cast<Match>().ToDictionary(m => m.Groups[1].Value,
                        m => m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : "true"));
                }
            }
            return types;
        }

        internal static List<Dictionary<string, string>> Instances(string folder, string domain, string type)
        {
            Read(Path.Combine(folder, domain + ".cfg")).TryGetValue(type, out List<Dictionary<string, string>> instances);
            return instances ?? new List<Dictionary<string, string>>();
        }

        internal static Dictionary<string, string> Identity(string folder) => Instances(folder, "SYS", "CONTROLLER").First();

        internal static bool Flag(Dictionary<string, string> instance, string name) =>
            instance.TryGetValue(name, out string value) && value.Equals("true", StringComparison.OrdinalIgnoreCase);
    }
}
