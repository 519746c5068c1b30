using System;
using System.Runtime.Serialization;
using UnityEngine;

namespace SerializationSurrogates {
	/// <summary>
	/// Lets a surrogate-aware formatter save Vector3, which Unity does not mark serializable. The
	/// keys "x", "y", "z" are the stored format, and changing them breaks reading existing saves.
	/// </summary>
	public class ForVector3 : ISerializationSurrogate {
		public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context) {
			Vector3 v3 = (Vector3)obj; // Cast to v3
			info.AddValue("x", v3.x); // Add the x parameter
			info.AddValue("y", v3.y); // Add the y parameter
			info.AddValue("z", v3.z); // Add the z parameter
		}

		public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) {
			// obj is a boxed copy, so the filled-in value must be returned for the formatter to
			// use it.
			Vector3 v3 = (Vector3)obj;
			v3.x = (float)info.GetValue("x", typeof(float)); //Set the x parameter
			v3.y = (float)info.GetValue("y", typeof(float)); //Set the y parameter
			v3.z = (float)info.GetValue("z", typeof(float)); //Set the z parameter
			obj = v3; // Set the object
			return (obj);
		}

		public static void AddTo(SurrogateSelector selector) {
			// Registered for every streaming context, so all files and streams use it.
			selector.AddSurrogate(typeof(Vector3), new StreamingContext(StreamingContextStates.All), new ForVector3());
		}
	}

	/// <summary>
	/// Same stored format as ForVector3 without "z", so saved Vector2 and Vector3 are not
	/// interchangeable.
	/// </summary>
	public class ForVector2 : ISerializationSurrogate {
		public void GetObjectData(System.Object obj, SerializationInfo info, StreamingContext context) {
			Vector2 v2 = (Vector2)obj; // Cast to v2
			info.AddValue("x", v2.x); // Add the x parameter
			info.AddValue("y", v2.y); // Add the y parameter
		}

		public System.Object SetObjectData(System.Object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) {
			Vector2 v2 = (Vector2)obj;
			v2.x = (float)info.GetValue("x", typeof(float)); //Set the x parameter
			v2.y = (float)info.GetValue("y", typeof(float)); //Set the y parameter
			obj = v2; // Set the object
			return (obj);
		}

		public static void AddTo(SurrogateSelector selector) {
			selector.AddSurrogate(typeof(Vector2), new StreamingContext(StreamingContextStates.All), new ForVector2());
		}
	}
}
