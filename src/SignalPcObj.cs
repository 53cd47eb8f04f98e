/*
 * Wraps an I/O signal as a cache entry whose data type comes from the signal's runtime class. Its
 * filters come from the filter it was fetched with, plus Common when it is also a common signal.
 * Entries sort by ordinal name.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers.PCSDK
{
    public class SignalPcObj : ISignalCache
    {
        public readonly SDKControllerBoundBase Tag;
        private readonly Boolean _common;
        private readonly IOFilterTypes _signalType;
        private IList<String> _filters;

        internal SignalPcObj(SDKControllerBoundBase tag, Boolean common, IOFilterTypes signalType)
        {
            Tag = tag;
            _common = common;
            _signalType = signalType;
            _filters = null;
        }

        public string Name => Tag.Name;

        public string DataType
        {
            get
            {
                // Checked by runtime type; a signal of none of the three classes reports Unknown.
                if (Tag is AnalogSignal)
                {
                    return "Analog";
                }

                if (Tag is DigitalSignal)
                {
                    return "Digital";
                }

                if (Tag is GroupSignal)
                {
                    return "Group";
                }

                return "Unknown";
            }
        }

        public IList<String> Filters
        {
            get
            {
                // Built once: each comma-separated name in the filter's text, such as Input and
                // Digital, becomes a trimmed entry, then Common is appended if flagged. The same
                // list is returned each time, so edits by a caller persist.
                if (_filters == null)
                {
                    _filters = new List<String>();
                    String[] filters = _signalType.ToString().Split(new [] {','});

                    foreach (String filter in filters)
                    {
                        _filters.Add(filter.Trim());
                    }

                    if (_common)
                    {
                        _filters.Add("Common");
                    }
                }
                return _filters;
            }
        }

        public int CompareTo(object obj)
        {
            if (obj is SignalPcObj)
            {
                SignalPcObj pObj = (SignalPcObj) obj;
                // A null or non-signal argument throws ArgumentException.
                return String.Compare(Name, pObj.Name, StringComparison.Ordinal);
            }
            throw new ArgumentException("Object is not SignalPCObj");
        }
    }
}
