/*
 * Finds controllers on the network and wraps each as a ControllerPcCache that is not yet
 * initialized. Every call runs a fresh scan, then filters the results by real or virtual according
 * to the two flags.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.Discovery;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers.PCSDK
{
    public class NetScanner : INetScanner
    {
        private NetworkScanner _netScanner;

        public NetScanner()
        {
            _netScanner = new NetworkScanner();
        }

        public List<IControllerCache> ScanControllers(Boolean includeRC, Boolean includeVC)
        {
            List<IControllerCache> ctrls = new List<IControllerCache>();
            try
            {
                if (_netScanner != null)
                {
                    _netScanner.Scan();
                    // Starts empty and gains one flag per requested kind; with neither flag the
                    // scan still runs, but an empty list is returned.
                    NetworkScannerSearchCriterias searchCriteria = 0;

                    if (includeRC)
                    {
                        searchCriteria |= NetworkScannerSearchCriterias.Real;
                    }

                    if (includeVC)
                    {
                        searchCriteria |= NetworkScannerSearchCriterias.Virtual;
                    }

                    if (searchCriteria == 0)
                    {
                        return ctrls;
                    }

                    foreach (ControllerInfo info in _netScanner.GetControllers(searchCriteria))
                    {
                        ctrls.Add(new ControllerPcCache(info));
                    }
                }

                return ctrls;
            }
            catch (Exception ex)
            {
                // Any failure, including one inside the scan, is rethrown wrapped, with the
                // original as inner exception.
                throw new Exception("Error in scanning controllers on the network", ex);
            }
        }

        public void Dispose()
        {
        }
    }
}
