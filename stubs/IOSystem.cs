// Stand-in for the controller SDK's I/O domain: the signals are the EIO_SIGNAL instances of
// the controller's EIO.cfg (-Name, -SignalType DI, DO, AI, AO, GI or GO, flag -Common).
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Controllers.IOSystemDomain
{
    [Flags]
    public enum IOFilterTypes
    {
        Input = 1,
        Output = 2,
        Digital = 4,
        Analog = 8,
        Group = 16,
        Common = 32
    }

    public abstract class Signal : SDKControllerBoundBase
    {
        protected Signal(string name) : base(name)
        {
        }
    }

    public class DigitalSignal : Signal
    {
        internal DigitalSignal(string name) : base(name)
        {
        }
    }

    public class AnalogSignal : Signal
    {
        internal AnalogSignal(string name) : base(name)
        {
        }
    }

    public class GroupSignal : Signal
    {
        internal GroupSignal(string name) : base(name)
        {
        }
    }

    public class SignalCollection : List<Signal>
    {
        public new bool Contains(Signal signal) => Exists(item => item.Name == signal.Name);
    }

    public class IOSystem
    {
        private readonly string _folder;

        internal IOSystem(string folder)
        {
            _folder = folder;
        }

        /// <summary>
        /// Keeps the signals that match every part the filter sets: direction, kind and Common.
        /// </summary>
        public SignalCollection GetSignals(IOFilterTypes filter)
        {
            SignalCollection signals = new SignalCollection();
            foreach (Dictionary<string, string> instance in CfgFile.Instances(_folder, "EIO", "EIO_SIGNAL"))
            {
                string name = instance["Name"];
                string signalType = instance["SignalType"];
                IOFilterTypes direction = signalType[1] == 'I' ? IOFilterTypes.Input : IOFilterTypes.Output;
                IOFilterTypes kind = signalType[0] == 'D' ? IOFilterTypes.Digital : signalType[0] == 'A' ? IOFilterTypes.Analog : IOFilterTypes.Group;

                if (Matches(filter, IOFilterTypes.Input | IOFilterTypes.Output, direction)
                    && Matches(filter, IOFilterTypes.Digital | IOFilterTypes.Analog | IOFilterTypes.Group, kind)
                    && (!filter.HasFlag(IOFilterTypes.Common) || CfgFile.Flag(instance, "Common")))
                {
                    signals.Add(kind == IOFilterTypes.Digital ? new DigitalSignal(name) :
                        kind == IOFilterTypes.Analog ? (Signal) new AnalogSignal(name) : new GroupSignal(name));
                }
            }
            return signals;
        }

        private static bool Matches(IOFilterTypes filter, IOFilterTypes part, IOFilterTypes value) =>
            (filter & part) == 0 || (filter & value) != 0;
    }
}
