/*
 * Wraps a RAPID data symbol as a cache entry whose type name, array shape and SDK type are read
 * from the symbol through reflection members that ControllerPcCache looks up. The type name and
 * SDK type are resolved on first use and kept, while dimensions are read again on every access.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using String = System.String;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers.PCSDK
{
    public class RapidDataCachePcObj : IRapidDataCache
    {
        public IRapidSymbol Tag;
        private String _dataType;
        private ITypeWrap _typeWrap;

        public RapidDataCachePcObj(IRapidSymbol tag)
        {
            Tag = tag;
            _dataType = String.Empty;
            _typeWrap = null;
        }

        public String Name => Tag.Name;

        public String DataType
        {
            get
            {
                // The type name is the last part of the symbol's type block URL, read once and
                // reused.
                if (_dataType == String.Empty)
                {
                    BlockUrl url = (BlockUrl) ControllerPcCache.PiTypeBlockUrl.GetValue(Tag, null);
                    _dataType = url.LastPartAsName;
                }
                return _dataType;
            }
        }

        public String[] BaseDataTypes => new[] {DataType};

        public IList<String> Filters => new List<String>(new string[] {DataType});

        public int[] Dimensions => (int[]) ControllerPcCache.MiGetArrayDimensions.Invoke(Tag, null);

        public Boolean IsArray
        {
            get
            {
                int[] dimension = Dimensions;
                // Scalar symbols give null or an empty array; one or more dimensions means an
                // array.
                return (dimension != null) && (dimension.Length > 0);
            }
        }

        internal Type GetSdkType(ControllerPcCache controller)
        {
            // The controller passed on the first call fixes the result; later calls return the
            // stored type whatever controller they pass.
            if (_typeWrap == null)
            {
                TypeProvider provider = new TypeProvider();
                _typeWrap = provider.GetTypeWrap(controller, DataType);
            }
            return _typeWrap.SDKType;
        }

        public int CompareTo(object obj)
        {
            if (obj is RapidDataCachePcObj)
            {
                RapidDataCachePcObj pcObj = (RapidDataCachePcObj) obj;
                return String.Compare(Name, pcObj.Name, StringComparison.Ordinal);
            }
            throw new ArgumentException("Object is not RapidDataCachePCObj");
        }
    }
}
