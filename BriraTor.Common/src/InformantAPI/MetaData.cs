/*
 * Renders metadata as wire text, with Build falling back to ToString. KeyValueList renders as
 * "(key=value~key=value)" and ValueList as "<value~value>". KeyValueList's internal Add methods
 * are called in turn: an Identifier with no pending key becomes the key, and the next Identifier
 * or VarValue is stored under it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BriraTor.InformantAPI
{
	public class MetaItem
	{
		public virtual string Build() { return ToString(); }
	}




	public class KeyValueList : MetaItem
	{ // (key=value~key=value) 
		Dictionary<string, VarValue> fKeyValueList;
		/// <summary>
		/// The pending key between Add calls; null means the next Identifier is taken as a key.
		/// </summary>
		string fKey;

		/// <summary>
		/// True by default, so reading a missing key gives a new empty VarValue instead of
		/// throwing.
		/// </summary>
		public bool AllowNonExistingKeys { get; set; }

		public KeyValueList() : base()
		{
			fKeyValueList = new Dictionary<string, VarValue>();
			AllowNonExistingKeys = true;
		}

		/// <summary>
		/// get or set a value
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public VarValue this[string key]
		{
			get
			{
				if (ContainsKey(key))
				{
					return fKeyValueList[key];
				}
				else if (AllowNonExistingKeys)
				{
					// The returned value is not stored, so changing it does not add the key.
					return new VarValue();
				}

				// if not allowing non existing key and doesnt contain it, fail
				throw new Exception("KeyValueList does not contain the key " + key);
			}
			set
			{
				// Assigning an existing key replaces its value.
				fKeyValueList[key] = value;
			}
		}

		public bool ContainsKey(string key) => fKeyValueList.ContainsKey(key);

		public override string ToString()
		{

			string result = "(";
			foreach (var kvpair in fKeyValueList)
			{
				// With values whose Build gives 1 and 2, this yields "(a=1~b=2)"; an empty list
				// yields "()".
				result += kvpair.Key + '=' + kvpair.Value.Build() + '~';
			}
			return result.TrimEnd('~') + ")"; ;
		}


		internal void Add(Identifier value)
		{
			if (fKey == null)
			{
				fKey = value.ToString();
			}
			else
			{
				// Dictionary.Add throws if the key is already present, so a repeated key fails
				// instead of replacing the first value.
				fKeyValueList.Add(fKey, value);
				fKey = null;
			}
		}

		internal void Add(VarValue value)
		{
			// Always treated as a value; with no pending key, fKey is null and Dictionary.Add
			// throws.
			fKeyValueList.Add(fKey, value);
			fKey = null;
		}
	}

	public class ValueList : MetaItem, IEnumerable<VarValue>
	{ // <value~value>

		List<VarValue> fValueList;

		public void Add(VarValue item)
		{
			fValueList.Add(item);
		}

		/// <summary>
		/// The enumerators are explicit interface implementations, so foreach works but the list
		/// itself stays private.
		/// </summary>
		IEnumerator<VarValue> IEnumerable<VarValue>.GetEnumerator() => fValueList.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => fValueList.GetEnumerator();

		// get a value
		public VarValue this[Int32 index] => fValueList[index];

		public ValueList() : base()
		{
			fValueList = new List<VarValue>();
		}

		public override string ToString()
		{
			var result = "<";

			fValueList.ForEach(Item => result += Item.Build() + '~');
			// Only the trailing separator goes; an empty list gives "<>".
			return result.Substring(0, result.Length - (Count > 0 ? 1 : 0)) + ">";
		}

		/// <summary>
		/// Used by ToString to decide whether a trailing separator must be cut.
		/// </summary>
		public Int32 Count => fValueList.Count;
	}


}
