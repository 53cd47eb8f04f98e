// Stand-in for the controller SDK's RAPID data types. A record keeps its RAPID components as
// public fields, in RAPID's order; an atomic type has one Value property.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace DRAVEVIO.Robotics.Controllers.RapidDomain
{
    public interface IRapidData
    {
        void FillFromString(string value);
    }

    /// <summary>
    /// Parses a RAPID value such as 3.5, TRUE, "text" or [[1,2,3],[1,0,0,0]] and fills the
    /// components from it.
    /// </summary>
    public abstract class RapidValue : IRapidData
    {
        public void FillFromString(string value)
        {
            int position = 0;
            Fill(Parse(value, ref position));
            if (value.Substring(position).Trim().Length > 0)
            {
                throw new FormatException("Unexpected text after the value: " + value);
            }
        }

        /// <summary>
        /// A record takes a list with one item for each of its public fields, in their order.
        /// </summary>
        internal virtual void Fill(object node)
        {
            List<object> items = node as List<object>;
            FieldInfo[] fields = GetType().GetFields();
            if (items == null || items.Count != fields.Length)
            {
                throw new FormatException(GetType().Name + " takes " + fields.Length + " components");
            }
            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i].GetValue(this) is RapidValue component)
                {
                    component.Fill(items[i]);
                }
                else
                {
                    fields[i].SetValue(this, fields[i].FieldType == typeof(bool) ? ToBool(items[i])
                        : Convert.ChangeType(ToDouble(items[i]), fields[i].FieldType, CultureInfo.InvariantCulture));
                }
            }
        }

        internal static double ToDouble(object node) => double.Parse((string) node, NumberStyles.Float, CultureInfo.InvariantCulture);

        internal static bool ToBool(object node) => bool.Parse((string) node);

        private static char At(string text, int position) => position < text.Length ? text[position] : '\0';

        /// <summary>
        /// A list for "[...]", the text between the quotes for a string, else the trimmed atom.
        /// </summary>
        private static object Parse(string text, ref int position)
        {
            while (char.IsWhiteSpace(At(text, position))) position++;
            if (At(text, position) == '[')
            {
                List<object> items = new List<object>();
                do
                {
                    position++;
                    items.Add(Parse(text, ref position));
                    while (char.IsWhiteSpace(At(text, position))) position++;
                } while (At(text, position) == ',');
                if (At(text, position++) != ']')
                {
                    throw new FormatException("Missing ] in " + text);
                }
                return items;
            }
            if (At(text, position) == '"')
            {
                int end = text.IndexOf('"', position + 1);
                if (end < 0)
                {
                    throw new FormatException("Missing \" in " + text);
                }
                string value = text.Substring(position + 1, end - position - 1);
                position = end + 1;
                return value;
            }
            int start = position;
            while (position < text.Length && text[position] != ',' && text[position] != ']') position++;
            return text.Substring(start, position - start).Trim();
        }
    }

    public class Bool : RapidValue
    {
        public bool Value { get; set; }

        internal override void Fill(object node) => Value = ToBool(node);
    }

    public class Num : RapidValue
    {
        public double Value { get; set; }

        internal override void Fill(object node) => Value = ToDouble(node);
    }

    public class Dnum : RapidValue
    {
        public double Value { get; set; }

        internal override void Fill(object node) => Value = ToDouble(node);
    }

    public class String : RapidValue
    {
        public string Value { get; set; } = "";

        internal override void Fill(object node) => Value = (string) node;
    }

    public class Pos : RapidValue
    {
        public float x, y, z;
    }

    public class Orient : RapidValue
    {
        public float q1, q2, q3, q4;
    }

    public class Pose : RapidValue
    {
        public Pos trans = new Pos();
        public Orient rot = new Orient();
    }

    public class ConfData : RapidValue
    {
        public int cf1, cf4, cf6, cfx;
    }

    public class ExtJoint : RapidValue
    {
        public float eax_a, eax_b, eax_c, eax_d, eax_e, eax_f;
    }

    public class RobJoint : RapidValue
    {
        public float rax_1, rax_2, rax_3, rax_4, rax_5, rax_6;
    }

    public class JointTarget : RapidValue
    {
        public RobJoint robax = new RobJoint();
        public ExtJoint extax = new ExtJoint();
    }

    public class RobTarget : RapidValue
    {
        public Pos trans = new Pos();
        public Orient rot = new Orient();
        public ConfData robconf = new ConfData();
        public ExtJoint extax = new ExtJoint();
    }

    public class LoadData : RapidValue
    {
        public float mass;
        public Pos cog = new Pos();
        public Orient aom = new Orient();
        public float ix, iy, iz;
    }

    public class ToolData : RapidValue
    {
        public bool robhold;
        public Pose tframe = new Pose();
        public LoadData tload = new LoadData();
    }

    public class WobjData : RapidValue
    {
        public bool robhold, ufprog;
        public String ufmec = new String();
        public Pose uframe = new Pose(), oframe = new Pose();
    }
}
