// Stand-in for the Unity engine: reads a shipped asset, a JSON object of its serialized fields, into a new
// instance of its class, as Unity deserializes an asset file (it is no Unity API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    internal static class AssetFile
    {
        #region Fill
        /// <summary>Makes the asset: its class is "m_Script" if given, else the requested type.</summary>
        public static Object Read(string json, Type requested)
        {
            var fields = (Dictionary<string, object>)new Parser(json).Value();
            Type type = fields.TryGetValue("m_Script", out object script) ? FindType((string)script) : requested;
            if (type == null || type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            var asset = (Object)Fill(Activator.CreateInstance(type, true), fields);
            asset.name = fields.TryGetValue("m_Name", out object name) ? (string)name : type.Name;
            return asset;
        }

        private static Type FindType(string fullName)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(fullName);
                if (type != null) return type;
            }
            return null;
        }

        private static object Fill(object target, Dictionary<string, object> fields)
        {
            foreach (FieldInfo f in Object.SerializedFields(target.GetType()))
            {
                if (fields.TryGetValue(f.Name, out object value)) f.SetValue(target, Convert(value, f.FieldType));
            }
            return target;
        }

        private static object Convert(object value, Type type)
        {
            // Any field that references a UnityEngine.Object always comes out null here, while
            // Unity's deserializer links it to the referenced asset; a JSON null gives the field
            // type's default.
            if (value == null || typeof(Object).IsAssignableFrom(type)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsEnum) return value is string s ? Enum.Parse(type, s) : Enum.ToObject(type, System.Convert.ToInt64(value));
            if (type == typeof(string) || type.IsPrimitive) return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (type.IsArray)
            {
                var items = (List<object>)value;
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(Convert(items[i], type.GetElementType()), i);
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (List<object>)value) list.Add(Convert(item, type.GetGenericArguments()[0]));
                return list;
            }
            return Fill(Activator.CreateInstance(type, true), (Dictionary<string, object>)value);
        }
        #endregion

        #region Parser
        /// <summary>JSON to Dictionary, List, string, double, bool and null.</summary>
        private sealed class Parser
        {
            private readonly string m_Text;
            private int m_At;

            public Parser(string text) { m_Text = text; }

            public object Value()
            {
                SkipSpace();
                char c = m_Text[m_At];
                if (c == '{') return ObjectValue();
                if (c == '[') return ArrayValue();
                if (c == '"') return StringValue();
                if (Take("true")) return true;
                if (Take("false")) return false;
                if (Take("null")) return null;
                int start = m_At;
                while (m_At < m_Text.Length && "+-.eE0123456789".IndexOf(m_Text[m_At]) >= 0) m_At++;
                if (start == m_At) throw new FormatException("Unexpected '" + c + "' at " + m_At + " in asset file.");
                return double.Parse(m_Text.Substring(start, m_At - start), CultureInfo.InvariantCulture);
            }

            private Dictionary<string, object> ObjectValue()
            {
                var fields = new Dictionary<string, object>();
                m_At++;
                while (!Closes('}'))
                {
                    SkipSpace();
                    string key = StringValue();
                    Expect(':');
                    fields[key] = Value();
                }
                return fields;
            }

            private List<object> ArrayValue()
            {
                var items = new List<object>();
                m_At++;
                while (!Closes(']')) items.Add(Value());
                return items;
            }

            private string StringValue()
            {
                Expect('"');
                var s = new StringBuilder();
                for (char c = m_Text[m_At++]; c != '"'; c = m_Text[m_At++])
                {
                    if (c != '\\') { s.Append(c); continue; }
                    c = m_Text[m_At++];
                    switch (c)
                    {
                        case 'n': s.Append('\n'); break;
                        case 't': s.Append('\t'); break;
                        case 'r': s.Append('\r'); break;
                        case 'b': s.Append('\b'); break;
                        case 'f': s.Append('\f'); break;
                        case 'u': s.Append((char)int.Parse(m_Text.Substring(m_At, 4), NumberStyles.HexNumber)); m_At += 4; break;
                        default: s.Append(c); break;
                    }
                }
                return s.ToString();
            }

            /// <summary>True at the closing bracket (consumed); skips the comma between items.</summary>
            private bool Closes(char close)
            {
                SkipSpace();
                if (m_Text[m_At] == close) { m_At++; return true; }
                if (m_Text[m_At] == ',') m_At++;
                return false;
            }

            private bool Take(string word)
            {
                if (string.CompareOrdinal(m_Text, m_At, word, 0, word.Length) != 0) return false;
                m_At += word.Length;
                return true;
            }

            private void Expect(char c)
            {
                SkipSpace();
                if (m_Text[m_At] != c) throw new FormatException("Expected '" + c + "' at " + m_At + " in asset file.");
                m_At++;
            }

            private void SkipSpace()
            {
                while (m_At < m_Text.Length && char.IsWhiteSpace(m_Text[m_At])) m_At++;
            }
        }
        #endregion
    }
}
