/*
 * Carries one read-only flag, Connected, set at construction, to connection-change handlers.
 */
using System;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers
{
    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionChangedEventArgs(Boolean connected)
        {
            Connected = connected;
        }

        public Boolean Connected { get; }
    }
}
