/*
 * Exposes a motion-system mechanical unit as a cache entry that reports whether it is a TCP robot;
 * Task is always empty.
 */
using System;
using DRAVEVIO.Robotics.Controllers.MotionDomain;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers.PCSDK
{
    public class MechanicalUnitCache : CachePcObj, IMechUnitCacheObj
    {
        public bool IsTcpRobot => ((MechanicalUnit)Tag).Type == MechanicalUnitType.TcpRobot;
        public string Task { get; } = String.Empty;

        public MechanicalUnitCache(MechanicalUnit unit) : base(unit)
        {
        }
    }
}
