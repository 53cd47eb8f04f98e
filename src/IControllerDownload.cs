using System;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers
{
    /// <summary>
    /// Logs on to a controller and downloads files to it.
    /// </summary>
    public interface IControllerDownload
    {
        void LogOn();

        void LogOff();

        void DownloadFile(String localFile, String remoteDirectory, String systemPath);

        Boolean FileExists(String remoteDirectory, String fileName);

        DateTime GetFileCreationTime(String remoteDirectory, String fileName);
    }
}
