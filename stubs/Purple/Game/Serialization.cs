// Stand-in for the engine library (Purple), which is not available: object serialization to plain
// XML. Values are read back in the order they were written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using Purple.Tools;

namespace Purple.Serialization
{
	/// <summary>Marks a field or property for serialization (true) or keeps it out (false). A type
	/// without any marked member is written with its public fields and read/write properties that
	/// hold strings, value types or arrays of them.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class SerializeAttribute : Attribute
	{
		readonly bool serialize;

		public SerializeAttribute() : this(true)
		{
		}

		public SerializeAttribute(bool serialize)
		{
			this.serialize = serialize;
		}

		public bool Serialize
		{
			get { return serialize; }
		}
	}

	/// <summary>Type bindings: a short name (and id) written instead of the type's full name.</summary>
	public class Serializer
	{
		public static readonly Serializer Instance = new Serializer();
		readonly Dictionary<Type, string> names = new Dictionary<Type, string>();
		readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		readonly Dictionary<int, Type> ids = new Dictionary<int, Type>();

		Serializer()
		{
		}

		public void AddBinding(Type type, int id, string name)
		{
			names[type] = name;
			types[name] = type;
			ids[id] = type;
		}

		internal string GetName(Type type)
		{
			string name;
			return names.TryGetValue(type, out name) ? name : type.FullName;
		}

		internal Type GetType(string name)
		{
			Type type;
			if (types.TryGetValue(name, out type))
				return type;
			type = TypeRegistry.GetType(name);
			if (type == null)
				throw new SerializationException("Unknown type: " + name);
			return type;
		}

		/// <summary>The members written for a type, base type members first.</summary>
		internal static List<MemberInfo> GetMembers(Type type)
		{
			List<Type> hierarchy = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				hierarchy.Insert(0, t);
			List<MemberInfo> marked = new List<MemberInfo>();
			bool anyMarked = false;
			foreach (Type t in hierarchy)
				foreach (MemberInfo member in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!(member is FieldInfo || member is PropertyInfo))
						continue;
					SerializeAttribute attribute = (SerializeAttribute)Attribute.GetCustomAttribute(member, typeof(SerializeAttribute));
					if (attribute == null)
						continue;
					anyMarked = true;
					if (attribute.Serialize)
						marked.Add(member);
				}
			if (anyMarked)
				return marked;
			List<MemberInfo> members = new List<MemberInfo>();
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
				if (IsValue(field.FieldType))
					members.Add(field);
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0 && IsValue(property.PropertyType))
					members.Add(property);
			return members;
		}

		/// <summary>Strings, value types and arrays of them; other objects (a window, say) are left out
		/// of a type that marks no members.</summary>
		static bool IsValue(Type type)
		{
			while (type.IsArray)
				type = type.GetElementType();
			return type == typeof(string) || type.IsValueType;
		}
	}

	/// <summary>Reads or writes named values through a codec, in sequence.</summary>
	public class SerializeStream
	{
		readonly XmlSerializeCodec codec;

		public SerializeStream(XmlSerializeCodec codec, Stream stream, bool write)
		{
			this.codec = codec;
			codec.Open(stream, write);
		}

		public void EnterObject(string name)
		{
			codec.EnterObject(name);
		}

		public void LeaveObject()
		{
			codec.LeaveObject();
		}

		public void Write(string name, string value)
		{
			codec.WriteValue(name, value);
		}

		public void Write(string name, int value)
		{
			codec.WriteValue(name, value);
		}

		public void Write(string name, float value)
		{
			codec.WriteValue(name, value);
		}

		public void WriteEnum(string name, Enum value)
		{
			codec.WriteValue(name, value.ToString());
		}

		public void WriteAsObject(string name, object value)
		{
			codec.WriteValue(name, value);
		}

		public string ReadString(string name)
		{
			return (string)codec.ReadValue(name, typeof(string));
		}

		public int ReadInt(string name)
		{
			return (int)codec.ReadValue(name, typeof(int));
		}

		public float ReadFloat(string name)
		{
			return (float)codec.ReadValue(name, typeof(float));
		}

		public object ReadEnum(string name, Type type)
		{
			return Enum.Parse(type, (string)codec.ReadValue(name, typeof(string)));
		}

		public object ReadObject(string name)
		{
			return codec.ReadValue(name, typeof(object));
		}

		/// <summary>Writes the document out; the stream itself stays open.</summary>
		public void Close()
		{
			codec.Close();
		}
	}

	/// <summary>Plain XML: one element per value, named as written; objects and arrays carry their
	/// type (or its binding name) in a "type" attribute, array items are "Item" elements, and null is
	/// an element with null="true".</summary>
	public class XmlSerializeCodec
	{
		const string ItemName = "Item";
		const string RootName = "Object";
		XmlDocument doc;
		Stream stream;
		bool writing;
		XmlElement parent;
		readonly Stack<XmlNode> cursors = new Stack<XmlNode>();
		XmlNode cursor;

		/// <summary>Reads one object from a file of the engine's file system.</summary>
		public static object Load(string fileName)
		{
			using (Stream stream = Engine.Instance.FileSystem.Open(fileName))
				return Load(stream);
		}

		public static object Load(Stream stream)
		{
			SerializeStream ss = new SerializeStream(new XmlSerializeCodec(), stream, false);
			object obj = ss.ReadObject(RootName);
			ss.Close();
			return obj;
		}

		/// <summary>Writes one object to a file of the engine's file system.</summary>
		public static void Save(object obj, string fileName)
		{
			using (Stream stream = Engine.Instance.FileSystem.Create(fileName))
				Save(obj, stream);
		}

		public static void Save(object obj, Stream stream)
		{
			SerializeStream ss = new SerializeStream(new XmlSerializeCodec(), stream, true);
			ss.WriteAsObject(RootName, obj);
			ss.Close();
		}

		internal void Open(Stream stream, bool write)
		{
			this.stream = stream;
			writing = write;
			doc = new XmlDocument();
			if (!write)
			{
				doc.Load(stream);
				cursor = null;
				parent = null;
			}
		}

		internal void Close()
		{
			if (writing && stream != null)
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.IndentChars = "\t";
				settings.CloseOutput = false;
				using (XmlWriter writer = XmlWriter.Create(stream, settings))
					doc.Save(writer);
			}
			stream = null;
		}

		internal void EnterObject(string name)
		{
			if (writing)
			{
				parent = Append(name);
				return;
			}
			XmlElement element = Next(name);
			cursors.Push(element);
			parent = element;
			cursor = null;
		}

		internal void LeaveObject()
		{
			if (writing)
			{
				parent = parent.ParentNode as XmlElement;
				return;
			}
			cursor = cursors.Pop();
			parent = cursor.ParentNode as XmlElement;
		}

		XmlElement Append(string name)
		{
			XmlElement element = doc.CreateElement(name);
			if (parent == null)
				doc.AppendChild(element);
			else
				parent.AppendChild(element);
			return element;
		}

		/// <summary>The next element at the current level, which must have the given name.</summary>
		XmlElement Next(string name)
		{
			XmlNode node = cursor == null ? (parent == null ? (XmlNode)doc.DocumentElement : parent.FirstChild) : cursor.NextSibling;
			while (node != null && !(node is XmlElement))
				node = node.NextSibling;
			if (node == null || node.Name != name)
				throw new SerializationException("Expected element " + name + ", found " + (node == null ? "nothing" : node.Name));
			cursor = node;
			return (XmlElement)node;
		}

		internal void WriteValue(string name, object value)
		{
			Write(Append(name), value);
		}

		internal object ReadValue(string name, Type type)
		{
			return Read(Next(name), type);
		}

		void Write(XmlElement element, object value)
		{
			if (value == null)
			{
				element.SetAttribute("null", "true");
				return;
			}
			Type type = value.GetType();
			if (type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal))
			{
				// "R" keeps every digit of a float or double, so it reads back as the same value.
				element.InnerText = value is float || value is double ? ((IFormattable)value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
				return;
			}
			element.SetAttribute("type", Serializer.Instance.GetName(type));
			if (type.IsArray)
			{
				foreach (object item in (Array)value)
				{
					XmlElement itemElement = doc.CreateElement(ItemName);
					element.AppendChild(itemElement);
					Write(itemElement, item);
				}
				return;
			}
			foreach (MemberInfo member in Serializer.GetMembers(type))
			{
				XmlElement memberElement = doc.CreateElement(member.Name);
				element.AppendChild(memberElement);
				Write(memberElement, member is FieldInfo ? ((FieldInfo)member).GetValue(value) : ((PropertyInfo)member).GetValue(value, null));
			}
		}

		object Read(XmlElement element, Type type)
		{
			if (element.GetAttribute("null") == "true")
				return null;
			if (element.HasAttribute("type"))
				type = Serializer.Instance.GetType(element.GetAttribute("type"));
			if (type == typeof(string))
				return element.InnerText;
			if (type.IsEnum)
				return Enum.Parse(type, element.InnerText);
			if (type.IsPrimitive || type == typeof(decimal))
				return Convert.ChangeType(element.InnerText, type, CultureInfo.InvariantCulture);
			if (type.IsArray)
			{
				List<XmlElement> items = new List<XmlElement>();
				foreach (XmlNode node in element.ChildNodes)
					if (node is XmlElement)
						items.Add((XmlElement)node);
				Array array = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++)
					array.SetValue(Read(items[i], type.GetElementType()), i);
				return array;
			}
			if (type == typeof(object))
				throw new SerializationException("No type given for element " + element.Name);
			object obj = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: FormatterServices.GetUninitializedObject(type);
			foreach (MemberInfo member in Serializer.GetMembers(type))
			{
				XmlElement memberElement = element[member.Name];
				if (memberElement == null)
					continue;
				FieldInfo field = member as FieldInfo;
				if (field != null)
					field.SetValue(obj, Read(memberElement, field.FieldType));
				else
					((PropertyInfo)member).SetValue(obj, Read(memberElement, ((PropertyInfo)member).PropertyType), null);
			}
			return obj;
		}
	}
}
