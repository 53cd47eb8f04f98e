// Stand-in for the controller SDK's motion domain: the units are the MECHANICAL_UNIT instances
// of the controller's MOC.cfg (-Name, -Type).
using System;
using System.Linq;

namespace DRAVEVIO.Robotics.Controllers.MotionDomain
{
    public enum MechanicalUnitType
    {
        TcpRobot,
        SingleAxis
    }

    public class MechanicalUnit : SDKControllerBoundBase
    {
        internal MechanicalUnit(string name, MechanicalUnitType type) : base(name)
        {
            Type = type;
        }

        public MechanicalUnitType Type { get; }
    }

    public class MotionSystem
    {
        private readonly string _folder;

        internal MotionSystem(string folder)
        {
            _folder = folder;
        }

        public MechanicalUnit[] MechanicalUnits => CfgFile.Instances(_folder, "MOC", "MECHANICAL_UNIT")
            .Select(unit => new MechanicalUnit(unit["Name"], (MechanicalUnitType) Enum.Parse(typeof(MechanicalUnitType), unit["Type"])))
            .ToArray();
    }
}
