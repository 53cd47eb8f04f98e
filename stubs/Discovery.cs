// Stand-in for the controller SDK's discovery: the network is the folder named by the
// environment variable CONTROLLER_NETWORK, and each subfolder with a SYS.cfg is one controller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DRAVEVIO.Robotics.Controllers.Discovery
{
    [Flags]
    public enum NetworkScannerSearchCriterias
    {
        Real = 1,
        Virtual = 2
    }

    public class NetworkScanner
    {
        private List<ControllerInfo> _found = new List<ControllerInfo>();

        public void Scan()
        {
            string network = Environment.GetEnvironmentVariable("CONTROLLER_NETWORK");
            _found = network == null ? new List<ControllerInfo>() :
                Directory.GetDirectories(network).Where(folder => File.Exists(Path.Combine(folder, "SYS.cfg")))
                    .OrderBy(folder => folder, StringComparer.Ordinal).Select(folder => new ControllerInfo(folder)).ToList();
        }

        public ControllerInfo[] GetControllers(NetworkScannerSearchCriterias criterias)
        {
            return _found.Where(info => criterias.HasFlag(info.IsVirtual ? NetworkScannerSearchCriterias.Virtual : NetworkScannerSearchCriterias.Real)).ToArray();
        }
    }
}
