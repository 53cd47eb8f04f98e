using System;
using System.Collections.Generic;
using System.Reflection;

using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.ScreenMaker.Controllers;

namespace DRAVEVIO.Robotics.ScreenMaker.Controllers.PCSDK
{
    public class TypeProvider : ITypeProvider
    {
        #region Built_In_Types

        private static Dictionary<string, ITypeWrap> _builtInTypes = null;

        /// <summary>
        /// The table is static and shared by every TypeProvider. It is built once under a lock on
        /// the TypeProvider type object, so concurrent first calls cannot build it twice. Each
        /// TypeWrap keeps the provider that triggered the build.
        /// </summary>
        private IDictionary<string, ITypeWrap> BuiltInTypes
        {
            get
            {
                lock (typeof(TypeProvider))
                {
                    if (_builtInTypes == null)
                    {
                        _builtInTypes = new Dictionary<string, ITypeWrap>();
                        TypeWrap tw;
                        // Each key must be unique, because Dictionary.Add throws on a
                        // duplicate. The key is the RapidType passed here, not the SDK class
                        // name.
                        tw = new TypeWrap(this, "Rapid/bool", new Bool());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/confdata", new ConfData());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/dnum", new Dnum());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/extjoint", new ExtJoint());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/jointtarget", new JointTarget());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/loaddata", new LoadData());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/num", new Num());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/orient", new Orient());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/pos", new Pos());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/pose", new Pose());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/robjoint", new RobJoint());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/robtarget", new RobTarget());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/string", new DRAVEVIO.Robotics.Controllers.RapidDomain.String());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/tooldata", new ToolData());
                        _builtInTypes.Add(tw.RapidType, tw);
                        tw = new TypeWrap(this, "Rapid/wobjdata", new WobjData());
                        _builtInTypes.Add(tw.RapidType, tw);
                    }
                    return _builtInTypes;
                }
            }
        }
        #endregion

        /// <summary>
        /// Int32, Single, Decimal and Double all collapse to "num" and Boolean to "bool". Any other
        /// type goes by its simple Name, so it resolves only if that name, lowercased, matches a
        /// built-in key. Otherwise the call throws.
        /// </summary>
        public ITypeWrap GetTypeWrap(Type type)
        {
            string rapidType;
            if (type == typeof(Double) || type == typeof(Single) || type == typeof(Decimal) || type == typeof(Int32))
                rapidType = "num";
            else if (type == typeof(Boolean))
                rapidType = "bool";
            else
                rapidType = type.Name;

            return this.GetTypeWrap(null, rapidType);

        }

        /// <summary>
        /// The values are copied into a new array, so callers cannot change the shared table
        /// through it.
        /// </summary>
        public ITypeWrap[] GetBuiltInTypes()
        {
            List<ITypeWrap> list = new List<ITypeWrap>(this.BuiltInTypes.Values);
            return list.ToArray();
        }

        public ITypeWrap[] GetControllerTypes(IControllerCache controller, string rapidScope)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reduces a .NET type name to a lookup key. Text after the first comma is dropped, as in
        /// an assembly-qualified name, and only the part after the last dot is kept. The rest is
        /// lowercased, so "DRAVEVIO.Robotics.Controllers.RapidDomain.RobTarget, SomeAssembly"
        /// becomes "Rapid/robtarget". A null dataType fails on the first call.
        /// </summary>
        public ITypeWrap GetTypeWrap(IControllerCache controller, string dataType)
        {
            int index = dataType.IndexOf(',');

            if (index != -1)
                dataType = dataType.Remove(index);

            if (dataType.IndexOf('.') != -1)
            {
                string[] parts = dataType.Split(new char[] { '.' });
                dataType = parts[parts.Length - 1];
            }

            string rapidType = string.Format("Rapid/{0}", dataType.ToLower());

            ITypeWrap typeWrap;

            if (this.BuiltInTypes.TryGetValue(rapidType, out typeWrap))
                return typeWrap;

            // Any name that is not one of the built-in keys ends here, including names from the
            // controller argument, which is never read.
            throw new NotImplementedException("Only base types are implemented");

        }
                
    }

    
    /// <summary>
    /// Represents a unique RAPID data type wrapper.
    /// An instance of this class represents the data type by wrapping the given SDK type or RAPID data type.
    /// </summary>
    internal class TypeWrap : ITypeWrap
    {
        #region Private_Fields
        private TypeProvider _typeProvider;
        private IDictionary<string, ITypeWrap> _components;
        private Type _type;
        private ConstructorInfo _ci;
        private string _rapidType;
        #endregion
        #region Internal_Constructors
        /// <summary>
        /// Initializes an instance of the <see cref="TypeWrap"/> class wrapping the type of the given SDK data.
        /// </summary>
        /// <param name="typeProvider">The owner type provider.</param>
        /// <param name="rapidType">The RAPID type key.</param>
        /// <param name="defData">A default instance of the SDK type that is wrapped.</param>
        internal TypeWrap(TypeProvider typeProvider, string rapidType, IRapidData defData)
        {
            _typeProvider = typeProvider;
            _components = null;
            _type = defData.GetType();
            _rapidType = rapidType;
            // This is null when the type declares no public parameterless constructor, as with
            // structs. CreateObject then falls back to Activator.
            _ci = defData.GetType().GetConstructor(new Type[] { });
        }
        #endregion
        #region Private_Properties
        /// <summary>
        /// Gets a dictionary that stores the name and type of all the components of the type.
        /// </summary>
        private IDictionary<string, ITypeWrap> Components
        {
            // Built on first access by reflecting only the public instance members declared on the
            // wrapped type itself. Each component type is resolved through the provider. If a
            // member's type is not built in, or is a primitive other than Int32, Single, Double or
            // Boolean, that lookup throws, and the exception surfaces here.
            get
            {
                if (_components == null)
                {
                    _components = new Dictionary<string, ITypeWrap>();

                    PropertyInfo[] pis = _type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    foreach (PropertyInfo property in pis)
                    {
                        // "Value" is left out so that a type's own value accessor is not listed as
                        // one of its components.
                        if (property.Name != "Value") //Skip AnyType
                            if (property.PropertyType.GetInterface("DRAVEVIO.Robotics.Controllers.RapidDomain.IRapidData") != null || property.PropertyType.IsPrimitive) 
                                _components.Add(property.Name, _typeProvider.GetTypeWrap(property.PropertyType));
                    }

                    FieldInfo[] fis = _type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                    foreach (FieldInfo field in fis)
                    {
                        // Fields are added after properties into the same dictionary. A field and
                        // a property with the same name would make Add throw.
                        if (field.FieldType.GetInterface("DRAVEVIO.Robotics.Controllers.RapidDomain.IRapidData") != null || field.FieldType.IsPrimitive)
                            _components.Add(field.Name, _typeProvider.GetTypeWrap(field.FieldType));
                    }
                }
                return _components;
            }
            
        }
        #endregion
        #region Public_Methods
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // The wrapped types come from IRapidData instances, so the name is normally the SDK
            // class name, for example "RobTarget".
            if (_type == null) return "<undefined>";
            else if (_type == typeof(double)) return "Num";
            else if (_type == typeof(bool)) return "Bool";
            else return _type.Name;
        }
        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object.</param>
        /// <returns>True if the specified Object is equal to the current Object.</returns>
        public override bool Equals(object obj)
        {
            // Two wraps count as equal when their names match, whatever their RapidType keys are.
            return obj != null && this.ToString() == obj.ToString();
        }
        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
        #region ITypeWrap_Members
        /// <summary>
        /// Gets the RAPID type.
        /// </summary>
        public string Name { get { return this.ToString(); } }
        /// <summary>
        /// Gets the SDKType that the instance wraps.
        /// </summary>
        public Type SDKType { get { return _type; } }
        /// <summary>
        /// Gets the RAPID type.
        /// </summary>
        public string RapidType { get { return _rapidType; } }
        /// <summary>
        /// Gets an <see cref="System.Array"/> of <see cref="System.String"/> containing the name of the components.
        /// </summary>
        public string[] ComponentsName { get { return new List<string>(this.Components.Keys).ToArray(); } }
        /// <summary>
        /// Returns the type of the component with the given name.
        /// </summary>
        /// <param name="name">The name of the component.</param>
        /// <returns>The type of the component or null if there is no component with the given name.</returns>
        public ITypeWrap GetComponentType(string name)
        {
            // If the name is not found, TryGetValue leaves typeInfo null, so null is returned.
            ITypeWrap typeInfo;
            this.Components.TryGetValue(name, out typeInfo);
            return typeInfo;
        }
        /// <summary>
        /// Create a new instance of the current type optionally populating it with the given value string.
        /// </summary>
        /// <param name="value">The optional string used to populate the object.</param>
        /// <returns>The created object.</returns>
        public object CreateObject(string value)
        {
            // If the created object does not implement IRapidData, data is null and filling it
            // from a non-empty value fails.
            IRapidData data = null;

            if (_ci != null)
                data = _ci.Invoke(null) as IRapidData;
            else
                data = Activator.CreateInstance(_type) as IRapidData;

            // A null or empty value leaves the instance in its default state. Otherwise the type's
            // own FillFromString parses the text.
            if (value != null && value != string.Empty)
                data.FillFromString(value);
            
            return data;
        }

        #endregion

    }
}
