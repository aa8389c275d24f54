// Stand-in for the Revit API, not the real thing: extensible storage. Schemas are registered for
// the session by GUID; entities are values kept per element (GetEntity hands out a copy, SetEntity
// stores one, inside a transaction).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
	public enum AccessLevel { Public = 1, Vendor = 2 }

	public class Schema
	{
		private static readonly Dictionary<Guid, Schema> Registered = new Dictionary<Guid, Schema>();
		private readonly List<Field> _fields = new List<Field>();

		internal Schema(SchemaBuilder b)
		{
			GUID = b.Guid;
			foreach(FieldBuilder f in b.Fields) _fields.Add(new Field(this, f.Name, f.Type));
		}

		public Guid GUID { get; }

		public static Schema Lookup(Guid guid) => Registered.TryGetValue(guid, out Schema s) ? s : null;

		public Field GetField(string fieldName) => _fields.FirstOrDefault(f => f.FieldName == fieldName);

		/// <summary>Removes the schema and every entity of it from all documents; this is not undone by a roll-back.</summary>
		public static void EraseSchemaAndAllEntities(Schema schema, bool overrideWriteAccessWithUserPermission)
		{
			foreach(Document doc in Document.OpenDocuments)
				foreach(Element e in doc.AllElements)
					e.Entities.Remove(schema.GUID);
			Registered.Remove(schema.GUID);
		}

		internal static void Register(Schema s)
		{
			if(Registered.ContainsKey(s.GUID)) throw new InvalidOperationException("A schema with this GUID is already registered.");
			Registered.Add(s.GUID, s);
		}
	}

	public class SchemaBuilder
	{
		internal readonly Guid Guid;
		internal string Name, Vendor;
		internal AccessLevel Read = AccessLevel.Public, Write = AccessLevel.Public;
		internal readonly List<FieldBuilder> Fields = new List<FieldBuilder>();

		public SchemaBuilder(Guid guid) { Guid = guid; }

		public SchemaBuilder SetSchemaName(string name) { Name = name; return this; }
		/// <summary>
		/// The documentation text is dropped in this stub, unlike Revit's SchemaBuilder, which
		/// keeps it on the finished schema.
		/// </summary>
		public SchemaBuilder SetDocumentation(string documentation) => this;
		public SchemaBuilder SetVendorId(string vendorId) { Vendor = vendorId; return this; }
		public SchemaBuilder SetReadAccessLevel(AccessLevel level) { Read = level; return this; }
		public SchemaBuilder SetWriteAccessLevel(AccessLevel level) { Write = level; return this; }

		public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
		{
			if(Fields.Any(f => f.Name == fieldName)) throw new ArgumentException("A field with this name already exists.", nameof(fieldName));
			var fb = new FieldBuilder(fieldName, fieldType);
			Fields.Add(fb);
			return fb;
		}

		/// <summary>Registers the schema; a GUID already registered throws.</summary>
		public Schema Finish()
		{
			if(string.IsNullOrEmpty(Name)) throw new InvalidOperationException("The schema has no name.");
			if((Read == AccessLevel.Vendor || Write == AccessLevel.Vendor) && string.IsNullOrEmpty(Vendor))
				throw new InvalidOperationException("A vendor access level needs a vendor id.");
			var s = new Schema(this);
			Schema.Register(s);
			return s;
		}
	}

	public class FieldBuilder
	{
		internal readonly string Name;
		internal readonly Type Type;
		internal FieldBuilder(string name, Type type) { Name = name; Type = type; }
		/// <summary>
		/// The documentation is dropped here too, unlike Revit, which keeps it on the field.
		/// </summary>
		public FieldBuilder SetDocumentation(string documentation) => this;
	}

	public class Field
	{
		internal Field(Schema schema, string name, Type valueType)
		{
			Schema = schema;
			FieldName = name;
			ValueType = valueType;
		}
		internal Schema Schema { get; }
		/// <summary>
		/// FieldName and ValueType are internal in this stub, while Revit's Field exposes them
		/// publicly.
		/// </summary>
		internal string FieldName { get; }
		internal Type ValueType { get; }
	}

	public class Entity
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		/// <summary>An invalid entity, as GetEntity returns when nothing is attached.</summary>
		internal Entity() { }

		public Entity(Schema schema) { Schema = schema ?? throw new ArgumentNullException(nameof(schema)); }

		internal Schema Schema { get; }

		public bool IsValid() => Schema != null;

		public T Get<T>(Field field)
		{
			CheckField(field, typeof(T));
			if(_values.TryGetValue(field.FieldName, out object v)) return (T)v;
			return typeof(T) == typeof(string) ? (T)(object)string.Empty : default(T);
		}


		public void Set<T>(Field field, T value)
		{
			CheckField(field, typeof(T));
			_values[field.FieldName] = value;
		}


		private void CheckField(Field field, Type t)
		{
			if(!IsValid()) throw new InvalidOperationException("The entity is not valid.");
			if(field == null || field.Schema != Schema) throw new ArgumentException("The field does not belong to the entity's schema.", nameof(field));
			if(field.ValueType != t) throw new ArgumentException("The value type does not match the field.", nameof(field));
		}

		internal Entity Copy()
		{
			var e = Schema == null ? new Entity() : new Entity(Schema);
			foreach(KeyValuePair<string, object> kv in _values) e._values[kv.Key] = kv.Value;
			return e;
		}
	}
}
