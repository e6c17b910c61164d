/*
 * Lets a formatter record and rename file names held in fields marked with FileRefAttribute. The
 * selector scans each type once and caches either its marked fields or a "none" flag. It returns a
 * SerializationHelper surrogate only for types that have marked fields. On serialization the
 * surrogate adds each non-empty marked value to the shared FileRefs table before writing the
 * members. On deserialization it restores the members, then replaces each marked value that
 * FileRefs maps to a new name, so AddFileRef(old, new) must be called on the same selector first.
 */
namespace DLE.Base
{
	using System;
	using System.Collections;
	using System.Reflection;
	using System.Runtime.Serialization;

	internal class SerializationHelper : ISerializationSurrogate
	{
		/// <summary>
		/// The marked fields of the single type this surrogate serves.
		/// </summary>
		private FieldInfo[] _fields;
		private SerializationSelectorHelper _selector;

		internal SerializationHelper(FieldInfo[] fields, SerializationSelectorHelper selector)
		{
			_fields = fields;
			_selector = selector;
		}

		#region ISerializationSurrogate Members

		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
			foreach (FieldInfo field in _fields)
			{
				// Marked fields must be strings, or this cast throws.
				string filename = (string)field.GetValue(obj);
				if (filename != null && filename.Length > 0)
					_selector.AddFileRef(filename);
			}

			// ISerializable objects write their own data; their file names were already recorded
			// above.
			ISerializable objSerializable = obj as ISerializable;
			if (objSerializable != null)
			{
				objSerializable.GetObjectData(info, context);
				return;
			}
			// Otherwise every serializable member is written under its member name.
			MemberInfo[] miSerializable
				= FormatterServices.GetSerializableMembers(obj.GetType(), context);

			object[] dataToSerialize = FormatterServices.GetObjectData(obj, miSerializable);

			for (int i = 0; i < miSerializable.Length; i++)
			{
				info.AddValue(miSerializable[i].Name, dataToSerialize[i]);
			}
		}

		public object SetObjectData(object obj, SerializationInfo info,
			StreamingContext context, ISurrogateSelector selector)
		{
			ISerializable objSerializable = obj as ISerializable;
			if (objSerializable != null)
			{
				// This is the (SerializationInfo, StreamingContext) constructor, invoked on the
				// already-allocated obj.
				ConstructorInfo ci = obj.GetType().GetConstructor(
					BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
					null,
					new Type[] { typeof(SerializationInfo), typeof(StreamingContext) },
					null
				);
				if (ci == null)
				{
					throw new SerializationException ("Special constructor not found");
				}

				ci.Invoke(obj, new object[] { info, context });
			}
			else
			{
				MemberInfo[] miSerializable = FormatterServices.GetSerializableMembers(obj.GetType(), context);
				object[] dataToSet = new object[miSerializable.Length];

				// enumerate all members in the info object
				SerializationInfoEnumerator sie = info.GetEnumerator();
				while (sie.MoveNext())
				{
					SerializationEntry entry = sie.Current;

					// find
					int i = 0;
					// Entries are matched to members by name; entries with no matching member are
					// ignored.
					for (; i < miSerializable.Length; i++)
					{
						if (miSerializable[i].Name == entry.Name)
							break;
					}

					if (i < miSerializable.Length)
						dataToSet[i] = entry.Value;
				}

				FormatterServices.PopulateObjectMembers(obj, miSerializable, dataToSet);
			}

			// The remapping runs after the members are restored, because the old names come from
			// the deserialized data.
			Hashtable hashFileRefs = _selector.FileRefs;
			foreach (FieldInfo field in _fields)
			{
				object oFileName = field.GetValue(obj);
				if (oFileName != null)
				{
					// A null lookup means no mapping exists, so the field keeps its value.
					object oNewFileName = hashFileRefs[oFileName];
					if (oNewFileName != null)
						field.SetValue(obj, oNewFileName);
				}
			}

			return obj;
		}

		#endregion
	}

	public class SerializationSelectorHelper : ISurrogateSelector
	{
		/// <summary>
		/// Maps each Type to the FieldInfo[] of its marked fields.
		/// </summary>
		private Hashtable _hashTypesWithFileRefs = new Hashtable();

		/// <summary>
		/// Types known to have no marked fields, so later calls return null without scanning again.
		/// </summary>
		private Hashtable _hashTypesWithoutFileRefs = new Hashtable();

		/// <summary>
		/// Maps a file name to true when recorded during serialization, or to its replacement name
		/// when added through AddFileRef(old, new).
		/// </summary>
		private Hashtable _hashFileRefs = new Hashtable();

		public SerializationSelectorHelper()
		{
		}

		public void AddFileRef(string Name)
		{
			_hashFileRefs[Name] = true;
		}

		public void AddFileRef(string OldName, string NewName)
		{
			_hashFileRefs[OldName] = NewName;
		}

		public Hashtable FileRefs
		{
			get { return _hashFileRefs; }
		}

		#region ISurrogateSelector Members

		/// <summary>
		/// No chaining: this returns null and ChainSelector discards its argument.
		/// </summary>
		public ISurrogateSelector GetNextSelector()
		{
			return null;
		}

		public void ChainSelector(ISurrogateSelector selector)
		{

		}

		/// <summary>
		/// Returning null lets the formatter handle the type normally; each helper shares the
		/// cached field array.
		/// </summary>
		public ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
		{
			selector = null;
			if (_hashTypesWithoutFileRefs.ContainsKey(type))
				return null;
			if (_hashTypesWithFileRefs.ContainsKey(type))
				return new SerializationHelper((FieldInfo[])_hashTypesWithFileRefs[type], this);

			MemberInfo[] miSerializable = FormatterServices.GetSerializableMembers(type, context);
			ArrayList alFileRefFields = new ArrayList();
			bool fFileRefFieldsExist = false;
			foreach (MemberInfo member in miSerializable)
			{
				FieldInfo field = member as FieldInfo;
				if (field != null)
				{
					Attribute[] fieldAttributes = Attribute.GetCustomAttributes(field);
					foreach (Attribute fieldAttribute in fieldAttributes)
					{
						if (fieldAttribute is FileRefAttribute)
						{
							fFileRefFieldsExist = true;
							alFileRefFields.Add(field);
							// The break adds a field only once, even if it carries several
							// FileRefAttributes.
							break;
						}

					}
				}
			}
			if (fFileRefFieldsExist)
			{
				FieldInfo[] aFileRefFields = (FieldInfo[])alFileRefFields.ToArray(typeof(FieldInfo));
				_hashTypesWithFileRefs[type] = aFileRefFields;
				return new SerializationHelper(aFileRefFields, this);
			}
			_hashTypesWithoutFileRefs[type] = true;
			return null;
		}

		#endregion
	}
}
