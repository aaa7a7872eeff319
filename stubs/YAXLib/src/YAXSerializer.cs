// Stand-in for YAXLib's YAXSerializer (YAXLib is not served by any registry here). It really writes
// an object as XML and reads it back, as the YAX attributes on its type describe.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace YAXLib
{
    /// <summary>
    /// Writes the public properties that have a setter (or, for types marked with
    /// <see cref="YAXSerializableTypeAttribute"/>, the members marked with
    /// <see cref="YAXSerializableFieldAttribute"/>) as elements named after the members. A null value
    /// and a value whose type differs from the declared one are marked with attributes of the
    /// stand-in's own namespace, so that they come back as they were.
    /// </summary>
    public class YAXSerializer
    {
        /// <summary>
        /// The null and realtype markers are read and written only in this namespace, unlike
        /// YAXLib, which uses its own yaxlib namespace for its realtype attribute. A realtype mark
        /// written by the library is therefore not recognised here, and the element is read as its
        /// declared type. XML written here likewise carries markers that the library does not look
        /// for.
        /// </summary>
        private static readonly XNamespace StandInNamespace = "urn:yaxlib-stand-in";
        private static readonly XName NullAttribute = StandInNamespace + "null";
        private static readonly XName RealTypeAttribute = StandInNamespace + "realtype";

        private readonly Type type;
        private readonly YAXExceptionHandlingPolicies exceptionPolicy;

        public YAXSerializer(Type type)
            : this(type, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors)
        {
        }

        public YAXSerializer(Type type, YAXExceptionHandlingPolicies exceptionPolicy)
        {
            this.type = type;
            this.exceptionPolicy = exceptionPolicy;
        }

        public string Serialize(object obj)
        {
            return SerializeToElement(obj).ToString();
        }

        public void Serialize(object obj, XmlWriter writer)
        {
            SerializeToElement(obj).WriteTo(writer);
        }

        public object Deserialize(string input)
        {
            XDocument document;
            try
            {
                document = XDocument.Parse(input, LoadOptions.PreserveWhitespace);
            }
            catch (XmlException e)
            {
                throw new YAXBadlyFormedXML(e);
            }

            return ReadValue(document.Root, this.type, null);
        }

        public object Deserialize(XmlReader reader)
        {
            XDocument document;
            try
            {
                document = XDocument.Load(reader, LoadOptions.PreserveWhitespace);
            }
            catch (XmlException e)
            {
                throw new YAXBadlyFormedXML(e);
            }

            return ReadValue(document.Root, this.type, null);
        }

        private XElement SerializeToElement(object obj)
        {
            XElement root = WriteValue(ItemName(this.type), this.type, obj, null);
            if (root.DescendantsAndSelf().Attributes().Any(a => a.Name.Namespace == StandInNamespace))
            {
                root.Add(new XAttribute(XNamespace.Xmlns + "yaxlib", StandInNamespace.NamespaceName));
            }

            return root;
        }

        #region Writing

        private XElement WriteValue(string name, Type declaredType, object value, MemberInfo member)
        {
            var element = new XElement(name);
            if (value == null)
            {
                element.SetAttributeValue(NullAttribute, "true");
                return element;
            }

            Type actualType = value.GetType();
            if (actualType != declaredType && actualType != Nullable.GetUnderlyingType(declaredType))
            {
                element.SetAttributeValue(RealTypeAttribute, actualType.FullName + ", " + actualType.Assembly.GetName().Name);
            }

            if (IsSimple(actualType))
            {
                element.Value = ToText(value, member);
            }
            else if (TryGetDictionaryTypes(actualType, out Type keyType, out Type valueType))
            {
                WriteDictionary(element, (IEnumerable)value, keyType, valueType, member);
            }
            else if (GetItemType(actualType) is Type itemType)
            {
                foreach (object item in (IEnumerable)value)
                {
                    element.Add(WriteValue(ItemName(itemType), itemType, item, null));
                }
            }
            else
            {
                WriteObject(element, value, actualType);
            }

            return element;
        }

        private void WriteObject(XElement element, object obj, Type objType)
        {
            foreach (MemberInfo member in SerializedMembers(objType))
            {
                Type memberType = MemberType(member);
                object value = GetValue(member, obj);
                if (IsAttributeForClass(member, memberType))
                {
                    if (value != null)
                    {
                        element.SetAttributeValue(MemberName(member), ToText(value, member));
                    }
                }
                else
                {
                    element.Add(WriteValue(MemberName(member), memberType, value, member));
                }
            }
        }

        private void WriteDictionary(XElement element, IEnumerable pairs, Type keyType, Type valueType, MemberInfo member)
        {
            var names = member?.GetCustomAttribute<YAXDictionaryAttribute>(true);
            string pairName = names?.EachPairName ?? "KeyValuePairOf" + ItemName(keyType) + ItemName(valueType);
            foreach (object pair in pairs)
            {
                var pairElement = new XElement(pairName);
                Type pairType = pair.GetType();
                WritePart(pairElement, names?.KeyName ?? "Key", keyType, pairType.GetProperty("Key").GetValue(pair),
                    names != null && names.SerializeKeyAs == YAXNodeTypes.Attribute);
                WritePart(pairElement, names?.ValueName ?? "Value", valueType, pairType.GetProperty("Value").GetValue(pair),
                    names != null && names.SerializeValueAs == YAXNodeTypes.Attribute);
                element.Add(pairElement);
            }
        }

        private void WritePart(XElement pairElement, string name, Type declaredType, object value, bool asAttribute)
        {
            if (asAttribute && value != null && IsSimple(value.GetType()))
            {
                pairElement.SetAttributeValue(name, ToText(value, null));
            }
            else
            {
                pairElement.Add(WriteValue(name, declaredType, value, null));
            }
        }

        private static string ToText(object value, MemberInfo member)
        {
            string format = member?.GetCustomAttribute<YAXFormatAttribute>(true)?.Format;
            switch (value)
            {
                case string text:
                    return text;
                case DateTime _:
                    return ((IFormattable)value).ToString(format ?? "O", CultureInfo.InvariantCulture);
                case double _:
                case float _:
                    return ((IFormattable)value).ToString(format ?? "R", CultureInfo.InvariantCulture);
                case Enum _:
                    return value.ToString();
                case IFormattable formattable:
                    return formattable.ToString(format, CultureInfo.InvariantCulture);
                case IConvertible convertible:
                    return convertible.ToString(CultureInfo.InvariantCulture);
                default:
                    return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
            }
        }

        #endregion

        #region Reading

        private object ReadValue(XElement element, Type declaredType, MemberInfo member)
        {
            if ((string)element.Attribute(NullAttribute) == "true")
            {
                return null;
            }

            Type valueType = declaredType;
            string realTypeName = (string)element.Attribute(RealTypeAttribute);
            if (realTypeName != null)
            {
                valueType = FindType(realTypeName)
                    ?? throw new YAXException("The type '" + realTypeName + "' of element '" + element.Name + "' is not known");
            }

            if (IsSimple(valueType))
            {
                return FromText(element.Value, valueType);
            }

            if (TryGetDictionaryTypes(valueType, out Type keyType, out Type itemValueType))
            {
                return ReadDictionary(element, valueType, keyType, itemValueType, member);
            }

            if (GetItemType(valueType) is Type itemType)
            {
                return ReadCollection(element, valueType, itemType);
            }

            return ReadObject(element, valueType);
        }

        private object ReadObject(XElement element, Type objType)
        {
            object obj = CreateInstance(objType);
            foreach (MemberInfo member in SerializedMembers(objType))
            {
                Type memberType = MemberType(member);
                string name = MemberName(member);
                bool asAttribute = IsAttributeForClass(member, memberType);
                XAttribute attribute = asAttribute ? element.Attribute(name) : null;
                XElement child = asAttribute ? null : element.Element(name);
                if (attribute == null && child == null)
                {
                    HandleMissingMember(obj, member, memberType, name, asAttribute);
                    continue;
                }

                object value;
                try
                {
                    value = asAttribute ? FromText(attribute.Value, memberType) : ReadValue(child, memberType, member);
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is InvalidCastException)
                {
                    throw new YAXException("The value of '" + name + "' cannot be read: " + e.Message, e);
                }

                SetValue(member, obj, value);
            }

            return obj;
        }

        private void HandleMissingMember(object obj, MemberInfo member, Type memberType, string name, bool isAttribute)
        {
            var errorIfMissed = member.GetCustomAttribute<YAXErrorIfMissedAttribute>(true);
            YAXExceptionTypes treatAs = errorIfMissed?.TreatAs ?? YAXExceptionTypes.Error;
            bool mustThrow = treatAs == YAXExceptionTypes.Error
                || (treatAs == YAXExceptionTypes.Warning && this.exceptionPolicy == YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
            if (mustThrow)
            {
                if (isAttribute)
                {
                    throw new YAXAttributeMissingException(name);
                }

                throw new YAXElementMissingException(name);
            }

            if (errorIfMissed != null && errorIfMissed.HasDefaultValue)
            {
                SetValue(member, obj, ConvertDefaultValue(errorIfMissed.DefaultValue, memberType));
            }
        }

        private object ReadCollection(XElement element, Type collectionType, Type itemType)
        {
            var items = element.Elements().Select(e => ReadValue(e, itemType, null)).ToList();
            object collection = CreateInstance(collectionType);
            MethodInfo add = collection.GetType().GetMethod("Add", new[] { itemType });
            foreach (object item in items)
            {
                if (collection is IList list)
                {
                    list.Add(item);
                }
                else
                {
                    add.Invoke(collection, new[] { item });
                }
            }

            return collection;
        }

        private object ReadDictionary(XElement element, Type dictionaryType, Type keyType, Type valueType, MemberInfo member)
        {
            var names = member?.GetCustomAttribute<YAXDictionaryAttribute>(true);
            string keyName = names?.KeyName ?? "Key";
            string valueName = names?.ValueName ?? "Value";
            object dictionary = CreateInstance(dictionaryType);
            MethodInfo add = dictionary.GetType().GetMethod("Add", new[] { keyType, valueType });
            foreach (XElement pairElement in element.Elements())
            {
                bool hasKey = TryReadPart(pairElement, keyName, keyType, out object key);
                bool hasValue = TryReadPart(pairElement, valueName, valueType, out object value);
                if (!hasKey || !hasValue)
                {
                    throw new YAXElementMissingException(hasKey ? valueName : keyName);
                }

                add.Invoke(dictionary, new[] { key, value });
            }

            return dictionary;
        }

        private bool TryReadPart(XElement pairElement, string name, Type declaredType, out object value)
        {
            value = null;
            XAttribute attribute = pairElement.Attribute(name);
            if (attribute != null)
            {
                value = FromText(attribute.Value, declaredType);
                return true;
            }

            XElement child = pairElement.Element(name);
            if (child != null)
            {
                value = ReadValue(child, declaredType, null);
                return true;
            }

            return false;
        }

        private static object FromText(string text, Type valueType)
        {
            Type type = Nullable.GetUnderlyingType(valueType) ?? valueType;
            if (type == typeof(string))
            {
                return text;
            }

            if (type.IsEnum)
            {
                return Enum.Parse(type, text.Trim());
            }

            if (type == typeof(bool))
            {
                return bool.Parse(text.Trim());
            }

            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            if (type == typeof(Guid))
            {
                return new Guid(text);
            }

            if (typeof(IConvertible).IsAssignableFrom(type))
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }

            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        private static object ConvertDefaultValue(object defaultValue, Type memberType)
        {
            if (defaultValue == null || memberType.IsInstanceOfType(defaultValue))
            {
                return defaultValue;
            }

            Type type = Nullable.GetUnderlyingType(memberType) ?? memberType;
            if (type.IsEnum)
            {
                return Enum.ToObject(type, defaultValue);
            }

            return Convert.ChangeType(defaultValue, type, CultureInfo.InvariantCulture);
        }

        private static Type FindType(string name)
        {
            Type found = Type.GetType(name, false);
            if (found != null)
            {
                return found;
            }

            string fullName = name.Substring(0, name.LastIndexOf(", ", StringComparison.Ordinal));
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(fullName, false))
                .FirstOrDefault(t => t != null);
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }

            return FormatterServices.GetUninitializedObject(type);
        }

        #endregion

        #region Type and member rules

        /// <summary>
        /// Types written as text: primitives, strings, enums, dates, and types without members of
        /// their own that a type converter turns into text and back.
        /// </summary>
        private static bool IsSimple(Type valueType)
        {
            Type type = Nullable.GetUnderlyingType(valueType) ?? valueType;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                type == typeof(DateTime) || type == typeof(Guid))
            {
                return true;
            }

            if (type == typeof(object) || typeof(IEnumerable).IsAssignableFrom(type) || SerializedMembers(type).Any())
            {
                return false;
            }

            TypeConverter converter = TypeDescriptor.GetConverter(type);
            return converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string));
        }

        private static bool TryGetDictionaryTypes(Type type, out Type keyType, out Type valueType)
        {
            Type dictionary = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            keyType = dictionary?.GetGenericArguments()[0];
            valueType = dictionary?.GetGenericArguments()[1];
            return dictionary != null;
        }

        private static Type GetItemType(Type type)
        {
            if (type == typeof(string))
            {
                return null;
            }

            Type enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (enumerable != null)
            {
                return enumerable.GetGenericArguments()[0];
            }

            return null;
        }

        /// <summary>
        /// The members written for a type, from its most derived class down; a property that a
        /// derived class redeclares is taken once.
        /// </summary>
        private static IEnumerable<MemberInfo> SerializedMembers(Type type)
        {
            var members = new List<MemberInfo>();
            var names = new HashSet<string>();
            bool attributedOnly = type.GetCustomAttribute<YAXSerializableTypeAttribute>(true)?.FieldsToSerialize == YAXSerializationFields.AttributedFieldsOnly;
            const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type level = type; level != null && level != typeof(object); level = level.BaseType)
            {
                foreach (MemberInfo member in level.GetMembers(declared))
                {
                    bool serialized = attributedOnly
                        ? (member is FieldInfo || member is PropertyInfo) && member.IsDefined(typeof(YAXSerializableFieldAttribute), true)
                        : member is PropertyInfo property && property.GetIndexParameters().Length == 0 &&
                          property.GetGetMethod() != null && property.GetSetMethod(true) != null;
                    if (serialized && !member.IsDefined(typeof(YAXDontSerializeAttribute), true) && names.Add(member.Name))
                    {
                        members.Add(member);
                    }
                }
            }

            return members;
        }

        private static bool IsAttributeForClass(MemberInfo member, Type memberType)
        {
            return member.IsDefined(typeof(YAXAttributeForClassAttribute), true) && IsSimple(memberType);
        }

        private static string MemberName(MemberInfo member)
        {
            return member.GetCustomAttribute<YAXSerializeAsAttribute>(true)?.SerializeAs ?? member.Name;
        }

        /// <summary>
        /// The element name of a root object or a collection item: the class's YAXSerializeAs name,
        /// or its type name, with generic arguments spelled out ("ListOfInt32").
        /// </summary>
        private static string ItemName(Type type)
        {
            string serializeAs = type.GetCustomAttribute<YAXSerializeAsAttribute>(false)?.SerializeAs;
            if (serializeAs != null)
            {
                return serializeAs;
            }

            if (type.IsGenericType)
            {
                string name = type.Name.Substring(0, type.Name.IndexOf('`'));
                return name + "Of" + string.Concat(type.GetGenericArguments().Select(ItemName));
            }

            return type.Name;
        }

        private static Type MemberType(MemberInfo member)
        {
            return member is PropertyInfo property ? property.PropertyType : ((FieldInfo)member).FieldType;
        }

        private static object GetValue(MemberInfo member, object obj)
        {
            return member is PropertyInfo property ? property.GetValue(obj) : ((FieldInfo)member).GetValue(obj);
        }

        private static void SetValue(MemberInfo member, object obj, object value)
        {
            if (member is PropertyInfo property)
            {
                property.GetSetMethod(true).Invoke(obj, new[] { value });
            }
            else
            {
                ((FieldInfo)member).SetValue(obj, value);
            }
        }

        #endregion
    }
}
