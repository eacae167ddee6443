// Stand-in for UnityEngine.JsonUtility, handed to System.Text.Json: public fields and [SerializeField] private
// fields (not properties, not [NonSerialized]), enums as numbers, arrays, lists and nested classes; fields missing
// from the JSON keep their defaults.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions s_Options = CreateOptions(false);
        static readonly JsonSerializerOptions s_PrettyOptions = CreateOptions(true);

        static JsonSerializerOptions CreateOptions(bool pretty)
        {
            DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
            resolver.Modifiers.Add(SerializedFieldsOnly);
            return new JsonSerializerOptions
            {
                TypeInfoResolver = resolver,
                WriteIndented = pretty,
                IndentSize = 4,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip
            };
        }

        static void SerializedFieldsOnly(JsonTypeInfo typeInfo)
        {
            if (typeInfo.Kind != JsonTypeInfoKind.Object)
                return;
            typeInfo.Properties.Clear();
            List<Type> chain = new List<Type>();
            for (Type t = typeInfo.Type; t != null && t != typeof(object); t = t.BaseType)
                chain.Insert(0, t);
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Unlike Unity, readonly fields, fields whose class lacks [Serializable] and
                    // dictionary fields are still serialized here.
                    if (field.IsNotSerialized || (!field.IsPublic && !field.IsDefined(typeof(SerializeField))) || field.Name.Contains('<'))
                        continue;
                    JsonPropertyInfo property = typeInfo.CreateJsonPropertyInfo(field.FieldType, field.Name);
                    property.Get = obj => field.GetValue(obj) ?? EmptyValue(field.FieldType);
                    property.Set = field.SetValue;
                    typeInfo.Properties.Add(property);
                }
            }
        }

        // The engine writes a null string, array, list or nested class as an empty one.
        static object EmptyValue(Type type)
        {
            if (type == typeof(string))
                return "";
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            bool plainClass = !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null;
            return plainClass ? Activator.CreateInstance(type) : null;
        }

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";
            // A top-level array, list or plain value is written as such here, whereas Unity
            // handles only objects and structs at the top level.
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? s_PrettyOptions : s_Options);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, s_Options);
        }
    }
}
