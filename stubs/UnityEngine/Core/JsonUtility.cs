// Stand-in for the Unity engine: JsonUtility on serialized fields through Newtonsoft.Json; engine-object fields are written as asset names.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		sealed class FieldResolver : DefaultContractResolver
		{
			static readonly ObjectNameConverter s_Names = new ObjectNameConverter();

			protected override List<MemberInfo> GetSerializableMembers(Type objectType) {
				var res = new List<MemberInfo>();
				foreach (var f in SerializedFields.Get(objectType))
					if (!IsDelegateShaped(f.FieldType)) res.Add(f);
				return res;
			}

			static bool IsDelegateShaped(Type t) {
				if (t.IsArray) t = t.GetElementType();
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
				return typeof(Delegate).IsAssignableFrom(t);
			}

			protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) {
				var props = base.CreateProperties(type, memberSerialization);
				var extra = new List<JsonProperty>();
				foreach (var p in props) {
					p.Readable = p.Writable = true;
					var f = p.DeclaringType.GetField(p.UnderlyingName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					var ft = p.PropertyType;
					if (typeof(Object).IsAssignableFrom(ft)) p.Converter = s_Names;
					else if ((ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType()))
						|| (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(ft.GetGenericArguments()[0])))
						p.ItemConverter = s_Names;
					if (f == null) continue;
					foreach (Serialization.FormerlySerializedAsAttribute old in f.GetCustomAttributes(typeof(Serialization.FormerlySerializedAsAttribute), false))
						if (old.oldName != p.PropertyName)
							extra.Add(new JsonProperty {
								PropertyName = old.oldName, UnderlyingName = p.UnderlyingName, PropertyType = ft, DeclaringType = p.DeclaringType,
								ValueProvider = p.ValueProvider, Readable = false, Writable = true, Converter = p.Converter, ItemConverter = p.ItemConverter,
							});
				}
				foreach (var e in extra) {
					bool taken = false;
					foreach (var p in props) taken |= p.PropertyName == e.PropertyName;
					if (!taken) props.Add(e);
				}
				return props;
			}

			protected override JsonObjectContract CreateObjectContract(Type objectType) {
				var c = base.CreateObjectContract(objectType);
				if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
					c.DefaultCreator = () => SerializedFields.NewInstance(objectType);
				return c;
			}
		}

		/// <summary>
		/// Engine objects are written as a name string and read back through Resources by that
		/// name; Unity's JsonUtility instead writes such references as an instanceID.
		/// </summary>
		sealed class ObjectNameConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
				if (reader.TokenType == JsonToken.String) return Resources.ResolveReference((string)reader.Value, objectType);
				if (reader.TokenType != JsonToken.Null) reader.Skip();
				return null;
			}
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
				var o = value as Object;
				if (Object.IsNull(o)) writer.WriteNull(); else writer.WriteValue(o.name);
			}
		}

		static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings {
			ContractResolver = new FieldResolver(),
			MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			TypeNameHandling = TypeNameHandling.None,
		};

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint) {
			if (obj == null) return "";
			var r = obj as ISerializationCallbackReceiver;
			// Only the top-level object receives OnBeforeSerialize (and, below,
			// OnAfterDeserialize); Unity's serializer also invokes these callbacks on nested
			// serializable objects.
			if (r != null) r.OnBeforeSerialize();
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type) {
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			var obj = JsonConvert.DeserializeObject(json, type, s_Settings);
			var r = obj as ISerializationCallbackReceiver;
			if (r != null) r.OnAfterDeserialize();
			return obj;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite) {
			if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
			JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
			var r = objectToOverwrite as ISerializationCallbackReceiver;
			if (r != null) r.OnAfterDeserialize();
		}
	}
}
