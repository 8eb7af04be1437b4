// Stand-in for the absent vendor framework: the serialization contract, an in-memory serialization data store, and a plain XML reader/writer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace AstraSW.Common.XML
{
    public enum SerializationType
    {
        Element,
        Attribute,
        Property,
        Content,
        Reference,
        StoredSemantic
    }

    public interface ISerializable
    {
        void Serialize(ISerializationData data);
    }

    public interface IDeserializable
    {
        void OnActivated(IReader reader);
    }

    public interface ISerializationData
    {
        void Add(object value, string name, SerializationType type = SerializationType.Element);
        void AddValueType<T>(T value, string name);
        void AddReferenceType<T>(T value, string name);
        void AddArray<T>(IEnumerable<T> items, string name, bool valueTypeItems = false, SerializationType type = SerializationType.Element);
    }

    public interface IDeserializationData
    {
        IEnumerable<string> PropertyNames { get; }
        object GetPropertyValue(string name);
        T GetPropertyValue<T>(string name, T defaultValue);
    }

    public interface IObjectActivator
    {
        bool CanFillProperties { get; }
        object CreateObject(IDeserializationData data);
        void FillProperties(IDeserializationData data, object item);
    }

    public interface ISerializator
    {
        void Serialize(object item, ISerializationData data);
    }

    public interface IXmlParser
    {
        object Parse(IReader reader, System.Xml.XmlReader xmlReader);
    }

    public interface IXmlValueWriter
    {
        void Write(IWriter writer, System.Xml.XmlWriter xmlWriter, object value);
    }

    public interface IReader
    {
        IDictionary<string, IObjectActivator> Activators { get; }
        IDictionary<string, IXmlParser> XmlParsers { get; }
        CultureInfo Culture { get; set; }
        int Version { get; }
    }

    public interface IWriter
    {
        IDictionary<Type, ISerializator> Serializators { get; }
        IDictionary<Type, IXmlValueWriter> XmlWriters { get; }
        CultureInfo Culture { get; set; }
    }

    public class DelegateXmlParser : IXmlParser
    {
        private readonly Func<IReader, System.Xml.XmlReader, object> _parse;

        public DelegateXmlParser(Func<IReader, System.Xml.XmlReader, object> parse)
        {
            _parse = parse;
        }

        public object Parse(IReader reader, System.Xml.XmlReader xmlReader)
        {
            return _parse(reader, xmlReader);
        }
    }

    public class DelegateXmlValueWriter : IXmlValueWriter
    {
        private readonly Action<IWriter, System.Xml.XmlWriter, object> _write;

        public DelegateXmlValueWriter(Action<IWriter, System.Xml.XmlWriter, object> write)
        {
            _write = write;
        }

        public void Write(IWriter writer, System.Xml.XmlWriter xmlWriter, object value)
        {
            _write(writer, xmlWriter, value);
        }
    }

    public class DelegateSerializator : ISerializator
    {
        private readonly Action<object, ISerializationData> _serialize;

        public DelegateSerializator(Action<object, ISerializationData> serialize)
        {
            _serialize = serialize;
        }

        public virtual void Serialize(object item, ISerializationData data)
        {
            _serialize(item, data);
        }
    }

    public class DelegateActivator : IObjectActivator
    {
        private readonly Func<IDeserializationData, object> _create;
        private readonly Action<IDeserializationData, object> _fill;

        public DelegateActivator(Func<IDeserializationData, object> create, Action<IDeserializationData, object> fill = null)
        {
            _create = create;
            _fill = fill;
        }

        public bool CanFillProperties { get { return _fill != null; } }

        public object CreateObject(IDeserializationData data)
        {
            return _create(data);
        }

        public void FillProperties(IDeserializationData data, object item)
        {
            _fill?.Invoke(data, item);
        }
    }

    internal static class Primitives
    {
        public static T ConvertTo<T>(object value, T defaultValue)
        {
            if (value is T typed) return typed;
            if (value == null) return defaultValue;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target) && !target.IsEnum)
            {
                try { return (T)System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture); }
                catch (Exception) { return defaultValue; }
            }
            return defaultValue;
        }

        public static bool IsPrimitive(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Version)
                || type == typeof(Uri) || type == typeof(byte[]) || type == typeof(CultureInfo);
        }

        public static string Format(object value)
        {
            switch (value)
            {
                case string s: return s;
                case DateTime d: return d.ToString("o", CultureInfo.InvariantCulture);
                case DateTimeOffset d: return d.ToString("o", CultureInfo.InvariantCulture);
                case TimeSpan t: return t.ToString("c", CultureInfo.InvariantCulture);
                case byte[] b: return System.Convert.ToBase64String(b);
                case CultureInfo c: return c.Name;
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case Enum e: return e.ToString();
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }

        public static object Parse(Type type, string text)
        {
            var c = CultureInfo.InvariantCulture;
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(DateTime)) return DateTime.Parse(text, c, DateTimeStyles.RoundtripKind);
            if (type == typeof(DateTimeOffset)) return DateTimeOffset.Parse(text, c, DateTimeStyles.RoundtripKind);
            if (type == typeof(TimeSpan)) return TimeSpan.ParseExact(text, "c", c);
            if (type == typeof(Guid)) return Guid.Parse(text);
            if (type == typeof(Version)) return Version.Parse(text);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(byte[])) return System.Convert.FromBase64String(text);
            if (type == typeof(CultureInfo)) return CultureInfo.GetCultureInfo(text);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(char)) return text.Length > 0 ? text[0] : '\0';
            if (type == typeof(IntPtr) || type == typeof(UIntPtr)) return null;
            return System.Convert.ChangeType(text, type, c);
        }
    }

    internal static class TypeResolver
    {
        private static readonly Dictionary<string, Type> _cache = new Dictionary<string, Type>();

        public static Type Resolve(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (_cache)
            {
                Type type;
                if (_cache.TryGetValue(name, out type)) return type;
                type = DoResolve(name.Trim());
                _cache[name] = type;
                return type;
            }
        }

        private static Type DoResolve(string name)
        {
            if (name.EndsWith("[]", StringComparison.Ordinal))
            {
                var element = DoResolve(name.Substring(0, name.Length - 2));
                return element == null ? null : element.MakeArrayType();
            }
            int tick = name.IndexOf('`');
            int bracket = name.IndexOf('[');
            if (tick >= 0 && bracket > tick && name.EndsWith("]", StringComparison.Ordinal))
            {
                var definition = Find(name.Substring(0, bracket));
                var arguments = Split(name.Substring(bracket + 1, name.Length - bracket - 2)).Select(DoResolve).ToArray();
                if (definition == null || arguments.Any(a => a == null)) return null;
                return definition.MakeGenericType(arguments);
            }
            return Find(name);
        }

        private static Type Find(string name)
        {
            var type = Type.GetType(name, false);
            if (type != null) return type;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(name, false);
                if (type != null) return type;
            }
            return null;
        }

        private static IEnumerable<string> Split(string arguments)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < arguments.Length; i++)
            {
                char ch = arguments[i];
                if (ch == '[') depth++;
                else if (ch == ']') depth--;
                else if (ch == ',' && depth == 0)
                {
                    yield return arguments.Substring(start, i - start);
                    start = i + 1;
                }
            }
            yield return arguments.Substring(start);
        }

        public static Type ElementType(Type collectionType)
        {
            if (collectionType.IsArray) return collectionType.GetElementType();
            if (collectionType.IsGenericType && collectionType.GetGenericTypeDefinition() == typeof(IEnumerable<>)) return collectionType.GetGenericArguments()[0];
            var enumerable = collectionType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable == null ? typeof(object) : enumerable.GetGenericArguments()[0];
        }

        public static Array ToTypedArray(Type elementType, IList<object> items)
        {
            var array = Array.CreateInstance(elementType, items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item == null || elementType.IsInstanceOfType(item)) array.SetValue(item, i);
                else if (item is IConvertible && typeof(IConvertible).IsAssignableFrom(elementType)) array.SetValue(System.Convert.ChangeType(item, elementType, CultureInfo.InvariantCulture), i);
            }
            return array;
        }
    }

    // Writes objects as nested <V> elements: n = name, t = type, id/ref for shared references, arr/dict for collections.
    public class XmlDataWriter : IWriter
    {
        // Files older than format 7 are re-laid out by the program after loading.
        public const int CurrentVersion = 7;

        private readonly Dictionary<Type, ISerializator> _serializators = new Dictionary<Type, ISerializator>();
        private readonly Dictionary<Type, IXmlValueWriter> _xmlWriters = new Dictionary<Type, IXmlValueWriter>();

        public IDictionary<Type, ISerializator> Serializators { get { return _serializators; } }
        public IDictionary<Type, IXmlValueWriter> XmlWriters { get { return _xmlWriters; } }
        public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;
        public int Version { get; set; } = CurrentVersion;

        public void Write(Stream stream, IEnumerable<object> items)
        {
            var settings = new XmlWriterSettings { Indent = true, CloseOutput = false, Encoding = new System.Text.UTF8Encoding(false) };
            using (var xml = System.Xml.XmlWriter.Create(stream, settings))
            {
                xml.WriteStartElement("Data");
                xml.WriteAttributeString("Version", Version.ToString(CultureInfo.InvariantCulture));
                var session = new Session(this, xml);
                foreach (var item in items)
                {
                    session.WriteValue(null, item, false);
                }
                xml.WriteEndElement();
            }
        }

        internal static bool IsKeyValuePair(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>);
        }

        private ISerializator FindSerializator(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                ISerializator serializator;
                if (_serializators.TryGetValue(t, out serializator)) return serializator;
            }
            return null;
        }

        private sealed class Session
        {
            private readonly XmlDataWriter _owner;
            private readonly System.Xml.XmlWriter _xml;
            private readonly Dictionary<object, int> _ids = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);

            public Session(XmlDataWriter owner, System.Xml.XmlWriter xml)
            {
                _owner = owner;
                _xml = xml;
            }

            public void WriteValue(string name, object value, bool asArray)
            {
                _xml.WriteStartElement("V");
                if (name != null) _xml.WriteAttributeString("n", name);
                if (value == null)
                {
                    _xml.WriteAttributeString("null", "1");
                    _xml.WriteEndElement();
                    return;
                }
                var type = value.GetType();
                _xml.WriteAttributeString("t", type.ToString());
                IXmlValueWriter valueWriter;
                if (Primitives.IsPrimitive(type))
                {
                    _xml.WriteString(Primitives.Format(value));
                }
                else if (_owner._xmlWriters.TryGetValue(type, out valueWriter))
                {
                    valueWriter.Write(_owner, _xml, value);
                }
                else
                {
                    int id;
                    if (!type.IsValueType && _ids.TryGetValue(value, out id))
                    {
                        _xml.WriteAttributeString("ref", id.ToString(CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        if (!type.IsValueType)
                        {
                            id = _ids.Count + 1;
                            _ids[value] = id;
                            _xml.WriteAttributeString("id", id.ToString(CultureInfo.InvariantCulture));
                        }
                        WriteContent(value, asArray);
                    }
                }
                _xml.WriteEndElement();
            }

            private void WriteContent(object value, bool asArray)
            {
                var serializator = _owner.FindSerializator(value.GetType());
                if (serializator != null)
                {
                    serializator.Serialize(value, new Data(this));
                }
                else if (!asArray && value is ISerializable serializable)
                {
                    serializable.Serialize(new Data(this));
                }
                else if (IsKeyValuePair(value.GetType()))
                {
                    var type = value.GetType();
                    WriteValue("Key", type.GetProperty("Key").GetValue(value), false);
                    WriteValue("Value", type.GetProperty("Value").GetValue(value), false);
                }
                else if (value is IDictionary dictionary)
                {
                    _xml.WriteAttributeString("dict", "1");
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        _xml.WriteStartElement("P");
                        WriteValue("Key", entry.Key, false);
                        WriteValue("Value", entry.Value, false);
                        _xml.WriteEndElement();
                    }
                }
                else if (value is IEnumerable enumerable)
                {
                    _xml.WriteAttributeString("arr", "1");
                    foreach (var item in enumerable)
                    {
                        WriteValue(null, item, false);
                    }
                }
                else
                {
                    _xml.WriteAttributeString("unsupported", "1");
                }
            }

            private sealed class Data : ISerializationData
            {
                private readonly Session _session;

                public Data(Session session)
                {
                    _session = session;
                }

                public void Add(object value, string name, SerializationType type = SerializationType.Element)
                {
                    _session.WriteValue(name, value, false);
                }

                public void AddValueType<T>(T value, string name)
                {
                    _session.WriteValue(name, value, false);
                }

                public void AddReferenceType<T>(T value, string name)
                {
                    _session.WriteValue(name, value, false);
                }

                public void AddArray<T>(IEnumerable<T> items, string name, bool valueTypeItems = false, SerializationType type = SerializationType.Element)
                {
                    _session.WriteValue(name, items, true);
                }
            }
        }
    }

    // Reads what XmlDataWriter wrote: registered activators first, then parsers, primitives, collections and nested Activator classes.
    public class XmlDataReader : IReader, INotifyPropertyChanged
    {
        private readonly Dictionary<string, IObjectActivator> _activators = new Dictionary<string, IObjectActivator>();
        private readonly Dictionary<string, IXmlParser> _parsers = new Dictionary<string, IXmlParser>();
        private int _version = -1;

        public event PropertyChangedEventHandler PropertyChanged;

        public IDictionary<string, IObjectActivator> Activators { get { return _activators; } }
        public IDictionary<string, IXmlParser> XmlParsers { get { return _parsers; } }
        public CultureInfo Culture { get; set; } = CultureInfo.InvariantCulture;

        public int Version
        {
            get { return _version; }
            set
            {
                if (_version == value) return;
                _version = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Version"));
            }
        }

        public IList<object> Read(Stream stream)
        {
            var document = XDocument.Load(stream);
            var root = document.Root;
            int version;
            Version = int.TryParse((string)root.Attribute("Version"), NumberStyles.Integer, CultureInfo.InvariantCulture, out version) ? version : 0;
            var session = new Session(this, root);
            var result = root.Elements("V").Select(session.ReadValue).ToList();
            session.Activate();
            return result;
        }

        // The nearest Activator the type declares or inherits; nested types are not inherited by reflection.
        private static IObjectActivator FindNestedActivator(Type type)
        {
            Type nested = null;
            for (; type != null && (nested = type.GetNestedType("Activator", BindingFlags.Public)) == null; type = type.BaseType) { }
            if (nested == null) return null;
            if (nested.IsGenericTypeDefinition)
            {
                if (!type.IsGenericType || nested.GetGenericArguments().Length != type.GetGenericArguments().Length) return null;
                nested = nested.MakeGenericType(type.GetGenericArguments());
            }
            if (nested.IsAbstract || !typeof(IObjectActivator).IsAssignableFrom(nested) || nested.GetConstructor(Type.EmptyTypes) == null) return null;
            return (IObjectActivator)System.Activator.CreateInstance(nested);
        }

        private sealed class Session
        {
            private readonly XmlDataReader _owner;
            private readonly Dictionary<int, object> _objects = new Dictionary<int, object>();
            private readonly Dictionary<int, XElement> _elements = new Dictionary<int, XElement>();
            private readonly HashSet<int> _reading = new HashSet<int>();
            private readonly List<IDeserializable> _activated = new List<IDeserializable>();

            public Session(XmlDataReader owner, XElement root)
            {
                _owner = owner;
                foreach (var element in root.Descendants("V"))
                {
                    int? id = (int?)element.Attribute("id");
                    if (id.HasValue) _elements[id.Value] = element;
                }
            }

            public void Activate()
            {
                foreach (var item in _activated)
                {
                    item.OnActivated(_owner);
                }
            }

            public object ReadValue(XElement element)
            {
                if (element.Attribute("null") != null) return null;
                var reference = element.Attribute("ref");
                if (reference != null)
                {
                    object known;
                    if (_objects.TryGetValue((int)reference, out known)) return known;
                    XElement target;
                    // A reference read before its object: read the object now, unless it is still being created.
                    return _elements.TryGetValue((int)reference, out target) && !_reading.Contains((int)reference) ? ReadValue(target) : null;
                }
                int? id = (int?)element.Attribute("id");
                if (!id.HasValue) return ReadObject(element, null);
                object existing;
                if (_objects.TryGetValue(id.Value, out existing)) return existing;
                _reading.Add(id.Value);
                try { return ReadObject(element, id); }
                finally { _reading.Remove(id.Value); }
            }

            private object ReadObject(XElement element, int? id)
            {
                string typeName = (string)element.Attribute("t");
                var type = TypeResolver.Resolve(typeName);
                if (type != null && Primitives.IsPrimitive(type)) return Primitives.Parse(type, element.Value);
                IObjectActivator activator;
                if (typeName != null && _owner._activators.TryGetValue(typeName, out activator)) return Activate(activator, element, id);
                IXmlParser parser;
                if (typeName != null && _owner._parsers.TryGetValue(typeName, out parser))
                {
                    using (var xml = element.CreateReader())
                    {
                        xml.MoveToContent();
                        return Register(id, parser.Parse(_owner, xml));
                    }
                }
                if (type == null || element.Attribute("unsupported") != null) return null;
                if (XmlDataWriter.IsKeyValuePair(type))
                {
                    var parts = element.Elements("V").ToList();
                    var arguments = type.GetGenericArguments();
                    var key = TypeResolver.ToTypedArray(arguments[0], new[] { parts.Count > 0 ? ReadValue(parts[0]) : null }).GetValue(0);
                    var value = TypeResolver.ToTypedArray(arguments[1], new[] { parts.Count > 1 ? ReadValue(parts[1]) : null }).GetValue(0);
                    return System.Activator.CreateInstance(type, key, value);
                }
                if (element.Attribute("dict") != null) return ReadDictionary(type, element, id);
                if (element.Attribute("arr") != null) return ReadCollection(type, element, id);
                activator = FindNestedActivator(type);
                if (activator == null) return null;
                _owner._activators[typeName] = activator;
                return Activate(activator, element, id);
            }

            private object Register(int? id, object value)
            {
                if (id.HasValue && value != null) _objects[id.Value] = value;
                return value;
            }

            private object Activate(IObjectActivator activator, XElement element, int? id)
            {
                var data = new Data(this, element);
                var item = Register(id, activator.CreateObject(data));
                if (item != null && activator.CanFillProperties) activator.FillProperties(data, item);
                if (item is IDeserializable deserializable) _activated.Add(deserializable);
                return item;
            }

            public List<object> ReadItems(XElement element)
            {
                return element.Elements("V").Select(ReadValue).ToList();
            }

            private object ReadCollection(Type type, XElement element, int? id)
            {
                var elementType = TypeResolver.ElementType(type);
                var items = ReadItems(element);
                if (type.IsArray) return Register(id, TypeResolver.ToTypedArray(elementType, items));
                object collection;
                if (type.IsInterface || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                {
                    var list = (IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                    if (!type.IsInstanceOfType(list)) return Register(id, TypeResolver.ToTypedArray(elementType, items));
                    collection = list;
                }
                else
                {
                    collection = System.Activator.CreateInstance(type);
                }
                Register(id, collection);
                var add = collection is IList ? null : type.GetMethod("Add", new[] { elementType });
                var addPair = add == null && XmlDataWriter.IsKeyValuePair(elementType) ? type.GetMethod("Add", elementType.GetGenericArguments()) : null;
                foreach (var item in TypeResolver.ToTypedArray(elementType, items))
                {
                    if (collection is IList nonGeneric) nonGeneric.Add(item);
                    else if (add != null) add.Invoke(collection, new[] { item });
                    else if (addPair != null && item != null) addPair.Invoke(collection, new[] { elementType.GetProperty("Key").GetValue(item), elementType.GetProperty("Value").GetValue(item) });
                }
                return collection;
            }

            public void ReadPairs(XElement element, List<object> keys, List<object> values)
            {
                foreach (var pair in element.Elements("P"))
                {
                    var parts = pair.Elements("V").ToList();
                    keys.Add(parts.Count > 0 ? ReadValue(parts[0]) : null);
                    values.Add(parts.Count > 1 ? ReadValue(parts[1]) : null);
                }
            }

            private object ReadDictionary(Type type, XElement element, int? id)
            {
                IDictionary dictionary;
                if (type.IsInterface || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                {
                    var arguments = type.IsGenericType && type.GetGenericArguments().Length == 2 ? type.GetGenericArguments() : new[] { typeof(object), typeof(object) };
                    dictionary = (IDictionary)System.Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(arguments));
                }
                else
                {
                    dictionary = (IDictionary)System.Activator.CreateInstance(type);
                }
                Register(id, dictionary);
                var keys = new List<object>();
                var values = new List<object>();
                ReadPairs(element, keys, values);
                for (int i = 0; i < keys.Count; i++)
                {
                    if (keys[i] != null) dictionary[keys[i]] = values[i];
                }
                return dictionary;
            }
        }

        // Values of one element, read lazily so that references to objects still being filled resolve.
        private sealed class Data : IDeserializationData
        {
            private readonly Session _session;
            private readonly XElement _element;
            private readonly Dictionary<string, XElement> _children = new Dictionary<string, XElement>();
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
            private readonly List<string> _names = new List<string>();

            public Data(Session session, XElement element)
            {
                _session = session;
                _element = element;
                if (element.Attribute("arr") != null)
                {
                    _names.Add("Count");
                    _names.Add("Items");
                }
                else if (element.Attribute("dict") != null)
                {
                    _names.Add("Count");
                    _names.Add("Keys");
                    _names.Add("Values");
                }
                else
                {
                    foreach (var child in element.Elements("V"))
                    {
                        var name = (string)child.Attribute("n");
                        if (name != null && !_children.ContainsKey(name))
                        {
                            _children[name] = child;
                            _names.Add(name);
                        }
                    }
                }
            }

            public IEnumerable<string> PropertyNames { get { return _names; } }

            public bool HasProperty(string name)
            {
                return _names.Contains(name);
            }

            public object GetPropertyValue(string name)
            {
                object value;
                if (_values.TryGetValue(name, out value)) return value;
                if (!HasProperty(name)) return null;
                var type = TypeResolver.Resolve((string)_element.Attribute("t"));
                if (_element.Attribute("arr") != null)
                {
                    var items = _session.ReadItems(_element);
                    _values["Count"] = items.Count;
                    _values["Items"] = TypeResolver.ToTypedArray(type == null ? typeof(object) : TypeResolver.ElementType(type), items);
                }
                else if (_element.Attribute("dict") != null)
                {
                    var keys = new List<object>();
                    var values = new List<object>();
                    _session.ReadPairs(_element, keys, values);
                    var arguments = type != null && type.IsGenericType && type.GetGenericArguments().Length == 2 ? type.GetGenericArguments() : new[] { typeof(object), typeof(object) };
                    _values["Count"] = keys.Count;
                    _values["Keys"] = TypeResolver.ToTypedArray(arguments[0], keys);
                    _values["Values"] = TypeResolver.ToTypedArray(arguments[1], values);
                }
                else
                {
                    _values[name] = _session.ReadValue(_children[name]);
                }
                return _values[name];
            }

            public T GetPropertyValue<T>(string name, T defaultValue)
            {
                if (!HasProperty(name)) return defaultValue;
                return Primitives.ConvertTo(GetPropertyValue(name), defaultValue);
            }
        }
    }

    public class CollectionActivator<T> : IObjectActivator
    {
        private readonly Func<T[], object> _create;

        public CollectionActivator(Func<T[], object> create)
        {
            _create = create;
        }

        public bool CanFillProperties { get { return false; } }

        public object CreateObject(IDeserializationData data)
        {
            var items = data.GetPropertyValue<IEnumerable<T>>("Items", null);
            return _create(items == null ? new T[0] : items.ToArray());
        }

        public void FillProperties(IDeserializationData data, object item)
        {
        }
    }

    public static class Helper
    {
        public static void AddArrayActivator<T>(this IReader reader)
        {
            reader.Activators[typeof(T[]).ToString()] = new CollectionActivator<T>(items => items);
        }

        public static void AddListActivator<T>(this IReader reader)
        {
            reader.Activators[typeof(List<T>).ToString()] = new CollectionActivator<T>(items => new List<T>(items));
        }

        public static void AddNotifyChangeListActivator<T>(this IReader reader)
        {
            reader.Activators[typeof(AstraSW.Common.Collections.NotifyChangeList<T>).ToString()] = new CollectionActivator<T>(items =>
            {
                var list = new AstraSW.Common.Collections.NotifyChangeList<T>();
                foreach (var item in items) list.Add(item);
                return list;
            });
        }

        public static void AddDictionaryActivator<TKey, TValue>(this IReader reader)
        {
            reader.Activators[typeof(Dictionary<TKey, TValue>).ToString()] = new DelegateActivator(data =>
            {
                var keys = data.GetPropertyValue<IEnumerable<TKey>>("Keys", null) ?? new TKey[0];
                var values = (data.GetPropertyValue<IEnumerable<TValue>>("Values", null) ?? new TValue[0]).ToArray();
                var result = new Dictionary<TKey, TValue>();
                int i = 0;
                foreach (var key in keys)
                {
                    if (key != null) result[key] = i < values.Length ? values[i] : default(TValue);
                    i++;
                }
                return result;
            });
        }

        public static void AddDictionarySerializator<TKey, TValue>(this IWriter writer)
        {
            writer.Serializators[typeof(Dictionary<TKey, TValue>)] = new DelegateSerializator((item, data) =>
            {
                var dictionary = (Dictionary<TKey, TValue>)item;
                data.AddValueType(dictionary.Count, "Count");
                data.AddArray(dictionary.Keys.ToArray(), "Keys");
                data.AddArray(dictionary.Values.ToArray(), "Values");
            });
        }

        public static void AddEnumParser<T>(this IReader reader)
        {
            if (!typeof(T).IsEnum) return;
            reader.XmlParsers[typeof(T).ToString()] = new DelegateXmlParser((r, xml) => Enum.Parse(typeof(T), xml.ReadElementContentAsString()));
        }

        public static void AddEnumXmlWriter<T>(this IWriter writer)
        {
            if (!typeof(T).IsEnum) return;
            writer.XmlWriters[typeof(T)] = new DelegateXmlValueWriter((w, xml, value) => xml.WriteString(value.ToString()));
        }

        public static void AddBinaryListActivator<T>(this IReader reader, Func<byte[], int, T> read, int itemLength)
        {
            reader.Activators[typeof(List<T>).ToString()] = new DelegateActivator(data => FromBytes(data, read, itemLength));
        }

        public static void AddBinaryListSerializator<T>(this IWriter writer, Action<T, byte[]> write, int itemLength)
        {
            writer.Serializators[typeof(List<T>)] = new DelegateSerializator((item, data) => data.AddReferenceType(ToBytes((List<T>)item, write, itemLength), "Bytes"));
        }

        public static void AddBinaryIntListActivator(this IReader reader)
        {
            reader.AddBinaryListActivator<int>(BitConverter.ToInt32, sizeof(int));
        }

        public static void AddBinaryIntListSerializator(this IWriter writer)
        {
            writer.AddBinaryListSerializator<int>((value, buffer) => BitConverter.GetBytes(value).CopyTo(buffer, 0), sizeof(int));
        }

        public static void AddBinnaryChannelListActivator<T, TKey>(this IReader reader, Func<byte[], int, T> read, int itemLength)
        {
            reader.Activators[typeof(Dictionary<TKey, List<T>>).ToString()] = new DelegateActivator(data =>
            {
                var keys = (data.GetPropertyValue<IEnumerable<TKey>>("Keys", null) ?? new TKey[0]).ToArray();
                var channels = (data.GetPropertyValue<IEnumerable<byte[]>>("Channels", null) ?? new byte[0][]).ToArray();
                var result = new Dictionary<TKey, List<T>>();
                for (int i = 0; i < keys.Length && i < channels.Length; i++)
                {
                    result[keys[i]] = FromBytes(channels[i], read, itemLength);
                }
                return result;
            });
        }

        public static void AddBinnaryChannelListSerializator<T, TKey>(this IWriter writer, Action<T, byte[]> write, int itemLength)
        {
            writer.Serializators[typeof(Dictionary<TKey, List<T>>)] = new DelegateSerializator((item, data) =>
            {
                var channels = (Dictionary<TKey, List<T>>)item;
                data.AddArray(channels.Keys.ToArray(), "Keys");
                data.AddArray(channels.Values.Select(v => ToBytes(v, write, itemLength)).ToArray(), "Channels");
            });
        }

        private static byte[] ToBytes<T>(IList<T> items, Action<T, byte[]> write, int itemLength)
        {
            var result = new byte[items.Count * itemLength];
            var buffer = new byte[itemLength];
            for (int i = 0; i < items.Count; i++)
            {
                write(items[i], buffer);
                Buffer.BlockCopy(buffer, 0, result, i * itemLength, itemLength);
            }
            return result;
        }

        private static List<T> FromBytes<T>(IDeserializationData data, Func<byte[], int, T> read, int itemLength)
        {
            var bytes = data.GetPropertyValue<byte[]>("Bytes", null);
            if (bytes != null) return FromBytes(bytes, read, itemLength);
            return new List<T>(data.GetPropertyValue<IEnumerable<T>>("Items", null) ?? new T[0]);
        }

        private static List<T> FromBytes<T>(byte[] bytes, Func<byte[], int, T> read, int itemLength)
        {
            var result = new List<T>(bytes.Length / itemLength);
            for (int index = 0; index + itemLength <= bytes.Length; index += itemLength)
            {
                result.Add(read(bytes, index));
            }
            return result;
        }
    }
}
