// Stand-in for the Sinbad.CsvUtil helper: reads a CSV file whose header row names the fields of
// T into one T per row. Values may be quoted ("a, b", with "" for a quote); numbers use the
// invariant culture; enums are read by name or number. Blank lines and lines starting with #
// are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Sinbad
{
    public static class CsvUtil
    {
        /// <summary>
        /// With strict, a header column that names no field of T, or a row with a different
        /// number of values than the header, is logged as an error; the rest is still read.
        /// </summary>
        public static List<T> LoadObjects<T>(string filename, bool strict = true) where T : new()
        {
            var result = new List<T>();
            var fields = new List<FieldInfo>();
            bool headerRead = false;
            int lineNumber = 0;
            foreach (var line in File.ReadAllLines(filename))
            {
                lineNumber++;
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                var values = SplitLine(line);
                if (!headerRead)
                {
                    headerRead = true;
                    foreach (var name in values)
                    {
                        var field = typeof(T).GetField(name.Trim(), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (field == null && strict)
                            Debug.LogError("CSV " + filename + ": column '" + name + "' names no field of " + typeof(T).Name);
                        fields.Add(field);
                    }
                    continue;
                }
                if (strict && values.Count != fields.Count)
                    Debug.LogError("CSV " + filename + " line " + lineNumber + ": " + values.Count + " values for " + fields.Count + " columns");
                var obj = new T();
                object boxed = obj;
                for (int i = 0; i < values.Count && i < fields.Count; i++)
                {
                    // An empty value leaves the field at its default.
                    if (fields[i] != null && (fields[i].FieldType == typeof(string) || values[i].Trim().Length > 0))
                        fields[i].SetValue(boxed, Parse(values[i], fields[i].FieldType));
                }
                result.Add((T)boxed);
            }
            return result;
        }

        static object Parse(string value, Type type)
        {
            if (type == typeof(string))
                return value;
            value = value.Trim();
            if (type.IsEnum)
                return Enum.Parse(type, value, true);
            if (type == typeof(bool))
                return value == "1" || (value != "0" && bool.Parse(value));
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        static List<string> SplitLine(string line)
        {
            var values = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                    }
                    else if (c == '"')
                        quoted = false;
                    else
                        current.Append(c);
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ',')
                {
                    values.Add(current.ToString());
                    current.Clear();
                }
                else
                    current.Append(c);
            }
            values.Add(current.ToString());
            return values;
        }
    }
}
