/*
 * Converts between objects and JSON text by reflecting over public instance fields, with
 * Json.Serialize and Json.Deserialize doing the text work. Serialization walks each field into a
 * Dictionary<string, object>, recursing through ObjectToDictionary for nested classes and for the
 * elements of arrays, lists and dictionaries; ArrayToJSON applies the same step to a top-level
 * collection. Deserialization parses the text into dictionaries and lists, matches each field to a
 * key, and writes converted values back, handing nested objects to DictionaryToObject and
 * primitive collections to GetPrimitiveGenericCollection and GetPrimitiveArray. Every method keeps
 * one key rule: with JSONableOnly true only fields carrying JSONableField are used, under that
 * attribute's key; otherwise every public field is used under its own name. No state is shared
 * between calls, and targets are built with Activator, so nested and element types need a
 * parameterless constructor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Linq.Expressions;
using JalsaLio.MiniJSON;

namespace JalsaLio
{
	/* 
	 * JSONable
	 * JSONAble Fields
	 * JSON Serializable Fields
	 * */
	public static class JSONExtension
	{
		/// <summary>
		/// Serializes a top-level array, List&lt;&gt; or Dictionary&lt;,&gt; into a JSON array or
		/// object in which each element is reduced to a field dictionary by ObjectToDictionary. Any
		/// other type returns null. The enableDebug flag only adds log lines, and obj must be
		/// non-null because its type is read first.
		/// </summary>
		public static string ArrayToJSON (this object obj, string excludedFields = null, bool JSONableOnly = true, bool enableDebug = false)
		{
			// Arrays are tested before generic types because an array type is never generic, so
			// the two branches cannot both match.
			if (obj.GetType().IsArray) {
				if(enableDebug) Debug.Log(obj + " is an Array");
				List<Dictionary<string,object>> items = new List<Dictionary<string, object>> ();

				Type elemType = obj.GetType().GetEnumeratedType();
				Array arrayInterface = Array.CreateInstance(elemType, 0);
				arrayInterface = obj as Array;

				if (arrayInterface != null) {
					for (int x = 0; x < arrayInterface.Length; x++) {
						// A null element gives a null entry, because ObjectToDictionary returns
						// null for null input. Element exclusions are not applied, since the
						// overload called here passes no excludedFields.
						items.Add (arrayInterface.GetValue (x).ObjectToDictionary (JSONableOnly));
					}
				}

				// Gives a JSON array of objects, one per element, in index order.
				return Json.Serialize (items);
			} else if(obj.GetType().IsGenericType) {
				// Only List<> is matched here. Other generic types, such as HashSet<>, fall
				// through to the final null.
				if (obj.GetType().GetGenericTypeDefinition () == typeof(List<>)) {
					if(enableDebug) Debug.Log(obj + " is a List");
					//Convert to List Interface
					List<Dictionary<string,object>> items = new List<Dictionary<string, object>> ();
					Type objType = typeof(List<>);
					Type constructedType = objType.MakeGenericType (obj.GetType ());
					IList listInterface = (IList)Activator.CreateInstance (constructedType);
					listInterface = obj as IList;
					
					//Fill Items
					for (int x = 0; x < listInterface.Count; x++) {
						// The list is read by index through IList, so the element type never has
						// to be known statically.
						items.Add (listInterface [x].ObjectToDictionary (JSONableOnly));
					}
					
					return Json.Serialize (items);
				} else if(obj.GetType().GetGenericTypeDefinition () == typeof(Dictionary<,>)) {
					// For a dictionary each value becomes a field dictionary under its original
					// key, and the result serializes as a JSON object.
					if(enableDebug) Debug.Log(obj + " is a Dictionary");
					Dictionary<string,Dictionary<string,object>> items = new Dictionary<string, Dictionary<string, object>> ();
					Type objType = typeof(Dictionary<,>);
					Type constructedType = objType.MakeGenericType (obj.GetType ().GetGenericArguments ());
					IDictionary dictInterface = (IDictionary)Activator.CreateInstance (constructedType);
					dictInterface = obj as IDictionary;
					
					//Fill Items
					foreach(string key in dictInterface.Keys) {
						// Keys are read as strings, so the output object keeps the source
						// dictionary's keys unchanged.
						items.Add (key, dictInterface [key].ObjectToDictionary (JSONableOnly));
					}
					
					return Json.Serialize (items);
				}
			}

			// Reached both for non-collection objects and for generic types other than List<> and
			// Dictionary<,>.
			return null;
		}

		/// <summary>
		/// Builds a dictionary of the object's public instance fields and serializes it.
		/// excludedFields is a comma-separated list of field names to leave out of this object
		/// only; nested objects are reduced through ObjectToDictionary with no exclusions.
		/// </summary>
		public static string ObjectToJSON (this object obj, string excludedFields, bool JSONableOnly = true)
		{ 
			//Process Exists

			string[] foundFields = null;

			List<string> exclude = new List<string> ();

			// The list is split on commas with no trimming. For example "hp, name" excludes "hp"
			// and " name", so the second field is still written unless the caller writes
			// "hp,name".
			if (!string.IsNullOrEmpty (excludedFields)) {
				foundFields = excludedFields.Split (',');
				
				for (int x = 0; x < foundFields.Length; x++) {
					exclude.Add (foundFields [x]);
				}//for
			}

			//Process Dictionary
			Dictionary<string, object> dic = new Dictionary<string, object> ();
			
			// Only public instance fields are read. Properties, private fields and static fields
			// never appear in the output.
			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.SetField;
			FieldInfo[] fieldInfo = obj.GetType ().GetFields (flags);
			int length = fieldInfo.Length;

			//Add Fields
			for (int x = 0; x < length; x++) {

				// Exclusion matches the C# field name, not a custom JSONableField key. Fields
				// whose name contains the >k__BackingField marker are skipped as well.
				if(exclude.Contains (fieldInfo[x].Name) || fieldInfo[x].Name.Contains(">k__BackingField")) continue;

				// Inherited attributes count too, because the inherit argument is true.
				object[] jsonable = fieldInfo [x].GetCustomAttributes (typeof(JSONableField), true);

				JSONableField customKey = null;
				
				// With JSONableOnly off, customKey stays null, so even an attributed field is
				// written under its plain field name.
				if (JSONableOnly) {
					//Does not contain annotation
					if (jsonable.Length < 1)
						continue;
					
					customKey = (JSONableField)jsonable [0];
				}
				
				// For example, [JSONableField] with key "hp" on a field named health writes "hp"
				// when JSONableOnly is true, and "health" when it is false. Two fields that end up
				// with the same key make dic.Add throw ArgumentException.
				string key = customKey != null ? customKey.key : fieldInfo [x].Name;
				
				//Primitive Types
				if (fieldInfo [x].FieldType == typeof(string) || fieldInfo [x].FieldType == typeof(int) || fieldInfo [x].FieldType == typeof(uint) || fieldInfo [x].FieldType == typeof(long) || fieldInfo [x].FieldType == typeof(ulong) || fieldInfo [x].FieldType == typeof(float) || fieldInfo [x].FieldType == typeof(bool)) {
					
					// The branch order matters. string is a class and string[] is an array, so
					// both must match here before the generic IsArray and IsClass branches, which
					// would otherwise turn them into field dictionaries. Value types not listed,
					// such as double, enums or structs, match no branch and are left out.
					dic.Add (key, fieldInfo [x].GetValue (obj));
					
				} else if (fieldInfo [x].FieldType == typeof(string[]) || 
				           fieldInfo [x].FieldType == typeof(int[]) || fieldInfo [x].FieldType == typeof(uint[]) || 
				           fieldInfo [x].FieldType == typeof(float[]) || 
				           fieldInfo [x].FieldType == typeof(bool[]) || 
				           fieldInfo [x].FieldType == typeof(long[]) || fieldInfo [x].FieldType == typeof(ulong[]) ||
				           fieldInfo [x].FieldType == typeof(List<string>) || 
				           fieldInfo [x].FieldType == typeof(List<int>) || fieldInfo [x].FieldType == typeof(List<long>) || fieldInfo [x].FieldType == typeof(List<ulong>) || fieldInfo [x].FieldType == typeof(List<uint>) || 
				           fieldInfo [x].FieldType == typeof(List<float>) || 
				           fieldInfo [x].FieldType == typeof(List<bool>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, string>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, int>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, uint>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, ulong>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, long>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, float>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, bool>)) {
					
					// Arrays, lists and string-keyed dictionaries of the listed primitive types
					// are stored as they are, and Json.Serialize writes them as JSON arrays and
					// objects.
					dic.Add (key, fieldInfo [x].GetValue (obj));
					
				}//Array
				else if(fieldInfo[x].FieldType.IsArray) {
					
					//Convert to new List<Dictionary<string, object>>
					
					List<Dictionary<string,object>> items = new List<Dictionary<string, object>> ();
					
					// Any other array is taken to hold objects, and each element is reduced to its
					// own field dictionary.
					Type elemType = fieldInfo[x].FieldType.GetEnumeratedType();
					Array arrayInterface = Array.CreateInstance(elemType, 0);
					arrayInterface = fieldInfo[x].GetValue (obj) as Array;
					
					if (arrayInterface != null) {
						for (int y = 0; y < arrayInterface.Length; y++) {
							items.Add (arrayInterface.GetValue (y).ObjectToDictionary (JSONableOnly));
						}
					}
					
					// A null array field becomes an empty array, because items is only filled when
					// the cast succeeds.
					dic.Add (key, items.ToArray ());
					
				}//Generic Type
				else if(fieldInfo[x].FieldType.IsGenericType) {
					
					//Using Generic List
					if (fieldInfo[x].FieldType.GetGenericTypeDefinition () == typeof(List<>)) {
						
						//Convert to List Interface
						List<Dictionary<string,object>> items = new List<Dictionary<string, object>> ();
						Type objType = typeof(List<>);
						Type constructedType = objType.MakeGenericType (fieldInfo[x].FieldType);
						IList listInterface = (IList)Activator.CreateInstance (constructedType);
						listInterface = fieldInfo [x].GetValue (obj) as IList ?? listInterface;
						
						//Fill Items
						for (int y = 0; y < listInterface.Count; y++) {
							// A null list field leaves the fallback list in use. Its count is
							// zero, so the key maps to an empty list rather than null.
							items.Add (listInterface [y].ObjectToDictionary (JSONableOnly));
						}
						
						dic.Add (key, items);
						
					}
					//Using Generic Dictionary
					else if(fieldInfo[x].FieldType.GetGenericTypeDefinition () == typeof(Dictionary<,>)) {
						
						// Handles dictionaries whose values are objects. Each value becomes a
						// field dictionary under its original key.
						Dictionary<string,Dictionary<string,object>> items = new Dictionary<string, Dictionary<string, object>> ();
						Type objType = typeof(Dictionary<,>);
						Type constructedType = objType.MakeGenericType (fieldInfo[x].FieldType.GetGenericArguments ());
						IDictionary dictInterface = (IDictionary)Activator.CreateInstance (constructedType);
						dictInterface = fieldInfo [x].GetValue (obj) as IDictionary ?? dictInterface;
						
						//Fill Items
						foreach(string key2 in dictInterface.Keys) {
							// A null dictionary field falls back to the empty instance, giving an
							// empty JSON object.
							items.Add (key2, dictInterface [key2].ObjectToDictionary (JSONableOnly));
						}
						
						dic.Add (key, items);
						
					}
					
				}//Generic Type
				else if(fieldInfo[x].FieldType.IsClass) {
					
					// Any other reference type is recursed into. A null field yields a null value,
					// because ObjectToDictionary returns null for null input.
					dic.Add (key, fieldInfo [x].GetValue (obj).ObjectToDictionary (JSONableOnly));
					
				}

			}//For

			// The nesting of dictionaries, lists and arrays built above is what decides the shape
			// of the JSON.
			string json = Json.Serialize (dic);

			return json;
		}

		/// <summary>
		/// Same as the two-argument form, with nothing excluded.
		/// </summary>
		public static string ObjectToJSON (this object obj, bool JSONableOnly = true)
		{
			return obj.ObjectToJSON (null, JSONableOnly);
		}

		/// <summary>
		/// Performs the same field walk and dispatch as ObjectToJSON but returns the dictionary
		/// instead of text. It is the recursive step the serializers use for nested objects and
		/// collection elements.
		/// </summary>
		public static Dictionary<string, object> ObjectToDictionary (this object obj, string excludedFields, bool JSONableOnly = true)
		{
			// A null object gives null, which lets callers store a JSON null for a null nested
			// field without checking first.
			if (obj == null) return null;

			//Process Exists
			
			string[] foundFields = null;

			List<string> exclude = new List<string> ();
			
			if (!string.IsNullOrEmpty (excludedFields)) {
				foundFields = excludedFields.Split (',');
				
				for (int x = 0; x < foundFields.Length; x++) {
					exclude.Add (foundFields [x]);
				}//for
			}

			//Process Dictionary
			Dictionary<string, object> dic = new Dictionary<string, object> ();
			
			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.SetField;
			FieldInfo[] fieldInfo = obj.GetType ().GetFields (flags);
			int length = fieldInfo.Length;
			
			//Add Fields
			for (int x = 0; x < length; x++) {
				
				// Here only the exclude list filters names. There is no >k__BackingField check as
				// in ObjectToJSON.
				if(exclude.Contains (fieldInfo[x].Name)) continue;

				object[] jsonable = fieldInfo [x].GetCustomAttributes (typeof(JSONableField), true);
				
				JSONableField customKey = null;
				
				if (JSONableOnly) {
					//Does not contain annotation
					if (jsonable.Length < 1)
						continue;
					
					customKey = (JSONableField)jsonable [0];
				}
				
				// The key rule is the same as in ObjectToJSON: the attribute key applies only
				// while JSONableOnly is true.
				string key = customKey != null ? customKey.key : fieldInfo [x].Name;
				
				//Primitive Types
				if (fieldInfo [x].FieldType == typeof(string) || fieldInfo [x].FieldType == typeof(int) || fieldInfo [x].FieldType == typeof(uint) || fieldInfo [x].FieldType == typeof(long) || fieldInfo [x].FieldType == typeof(ulong) || fieldInfo [x].FieldType == typeof(float) || fieldInfo [x].FieldType == typeof(bool)) {
					
					// Primitives are stored as they are. The branch order below matches
					// ObjectToJSON and has the same reasons.
					dic.Add (key, fieldInfo [x].GetValue (obj));
					
				} else if (fieldInfo [x].FieldType == typeof(string[]) || 
				           fieldInfo [x].FieldType == typeof(int[]) || fieldInfo [x].FieldType == typeof(uint[]) || 
				           fieldInfo [x].FieldType == typeof(float[]) || 
				           fieldInfo [x].FieldType == typeof(bool[]) || 
				           fieldInfo [x].FieldType == typeof(long[]) || fieldInfo [x].FieldType == typeof(ulong[]) ||
				           fieldInfo [x].FieldType == typeof(List<string>) || 
				           fieldInfo [x].FieldType == typeof(List<int>) || fieldInfo [x].FieldType == typeof(List<long>) || fieldInfo [x].FieldType == typeof(List<ulong>) || fieldInfo [x].FieldType == typeof(List<uint>) || 
				           fieldInfo [x].FieldType == typeof(List<float>) || 
				           fieldInfo [x].FieldType == typeof(List<bool>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, string>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, int>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, uint>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, ulong>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, long>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, float>) || 
				           fieldInfo [x].FieldType == typeof(Dictionary<string, bool>)) {
					
					dic.Add (key, fieldInfo [x].GetValue (obj));
					
				}//Array
				else if(fieldInfo[x].FieldType.IsArray) {
					
					//Convert to new List<Dictionary<string, object>>
					
					List<Dictionary<string,object>> items = new List<Dictionary<string, object>> ();
					
					Type elemType = fieldInfo[x].FieldType.GetEnumeratedType();
					Array arrayInterface = Array.CreateInstance(elemType, 0);
					arrayInterface = fieldInfo[x].GetValue (obj) as Array;
					
					if (arrayInterface != null) {
						for (int y = 0; y < arrayInterface.Length; y++) {
							items.Add (arrayInterface.GetValue (y).ObjectToDictionary (JSONableOnly));
						}
					}
					
					// Nested object arrays are stored as arrays of field dictionaries, and a null
					// array gives an empty one.
					dic.Add (key, items.ToArray ());
					
				}//Generic Type
				else if(fieldInfo[x].FieldType.IsGenericType) {
					
					//Using Generic List
					if (fieldInfo[x].FieldType.GetGenericTypeDefinition () == typeof(List<>)) {
						
						//Convert to List Interface
						List<Dictionary<string,object>> items = new List<Dictionary<string, object>> ();
						Type objType = typeof(List<>);
						Type constructedType = objType.MakeGenericType (fieldInfo[x].FieldType);
						IList listInterface = (IList)Activator.CreateInstance (constructedType);
						listInterface = fieldInfo [x].GetValue (obj) as IList ?? listInterface;
						
						//Fill Items
						for (int y = 0; y < listInterface.Count; y++) {
							items.Add (listInterface [y].ObjectToDictionary (JSONableOnly));
						}
						
						// A list of objects becomes a List of field dictionaries, and a null list
						// gives an empty list.
						dic.Add (key, items);
						
					}
					//Using Generic Dictionary
					else if(fieldInfo[x].FieldType.GetGenericTypeDefinition () == typeof(Dictionary<,>)) {
						
						Dictionary<string,Dictionary<string,object>> items = new Dictionary<string, Dictionary<string, object>> ();
						Type objType = typeof(Dictionary<,>);
						Type constructedType = objType.MakeGenericType (fieldInfo[x].FieldType.GetGenericArguments ());
						IDictionary dictInterface = (IDictionary)Activator.CreateInstance (constructedType);
						dictInterface = fieldInfo [x].GetValue (obj) as IDictionary ?? dictInterface;
						
						//Fill Items
						foreach(string key2 in dictInterface.Keys) {
							items.Add (key2, dictInterface [key2].ObjectToDictionary (JSONableOnly));
						}
						
						// A null dictionary field gives an empty dictionary here too.
						dic.Add (key, items);
						
					}
					
				}//Generic Type
				else if(fieldInfo[x].FieldType.IsClass) {
					
					// A null nested object gives a null entry.
					dic.Add (key, fieldInfo [x].GetValue (obj).ObjectToDictionary (JSONableOnly));
					
				}
				
			}//For

			// The caller owns the returned dictionary. No reference to it is kept.
			return dic;
		}

		/// <summary>
		/// Every recursive call in this file goes through this overload, so excludedFields never
		/// reaches nested objects.
		/// </summary>
		public static Dictionary<string, object> ObjectToDictionary (this object obj, bool JSONableOnly = true)
		{
			return obj.ObjectToDictionary (null, JSONableOnly);
		}

		/* 
		 * Converts JSON String Fields into Behaviour Fields (MonoBehaviour)
		 * */
		public static void JSONToMono (this string json, MonoBehaviour behaviour, bool enableDebug = false, bool JSONableOnly = true)
		{
			// Fills the public fields of an existing MonoBehaviour from a JSON object in place.
			// Fields whose key is absent keep their current values. Some arrays, lists and
			// dictionaries of objects reuse the instance already in the field, and nested objects
			// are filled through DictionaryToObject with its default JSONableOnly of true.
			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.SetField;
			FieldInfo[] fieldInfo = behaviour.GetType ().GetFields (flags);
			int length = fieldInfo.Length;
			
			//Process Dicionary
			Dictionary<string, object> outerDict = new Dictionary<string, object> ();
			
			// The as-cast gives null when the text is not valid JSON or is a JSON array rather
			// than an object.
			outerDict = Json.Deserialize (json) as Dictionary<string, object>;
			
			// A null or empty object leaves the behaviour untouched and logs nothing.
			if (outerDict != null && outerDict.Count > 0) {
				
				for (int x = 0; x < length; x++) {
					
					object[] jsonable = fieldInfo [x].GetCustomAttributes (typeof(JSONableField), true);
					
					JSONableField customKey = null;
					
					if (JSONableOnly) {
						//Does not contain annotation
						if (jsonable.Length < 1)
							continue;
						
						customKey = (JSONableField)jsonable [0];
					}
					
					// The key must match the one used to write the data. For example, a field
					// written with JSONableOnly true under an attribute key is not found again
					// when read with JSONableOnly false.
					string key = customKey != null ? customKey.key : fieldInfo [x].Name;
					
					// The presence check also protects the helper calls below, whose dictionary
					// indexer would throw on a missing key.
					if (outerDict.ContainsKey (key)) {
						
						// - Primitives
						if (fieldInfo [x].FieldType == typeof(string) || fieldInfo [x].FieldType == typeof(bool)) {
							
							// string and bool are assigned without conversion, so the parsed value
							// must already be of that type, otherwise SetValue throws.
							fieldInfo [x].SetValue (behaviour, outerDict [key]);
							
						} else if (fieldInfo [x].FieldType == typeof(int)) {
							
							// Integers go through Convert, so any parsed numeric type is accepted.
							// Values outside the field's range throw OverflowException, and a JSON
							// null becomes 0.
							fieldInfo [x].SetValue (behaviour, Convert.ToInt32 (outerDict [key]));
							
						} else if (fieldInfo [x].FieldType == typeof(uint)) {
							
							fieldInfo [x].SetValue (behaviour, Convert.ToUInt32 (outerDict [key]));
							
						} else if (fieldInfo [x].FieldType == typeof(long)) {
							
							fieldInfo [x].SetValue (behaviour, Convert.ToInt64 (outerDict [key]));
							
						} else if (fieldInfo [x].FieldType == typeof(ulong)) {
							
							fieldInfo [x].SetValue (behaviour, Convert.ToUInt64 (outerDict [key]));
							
						} else if (fieldInfo [x].FieldType == typeof(float)) {
							
							// Floats are round-tripped through text, so a value parsed as any
							// number type can be read into a float.
							fieldInfo [x].SetValue (behaviour,  float.Parse(outerDict [key].ToString()));
							
						} else if (fieldInfo [x].FieldType == typeof(string[]) || 
						           fieldInfo [x].FieldType == typeof(int[]) || fieldInfo [x].FieldType == typeof(uint[]) || 
						           fieldInfo [x].FieldType == typeof(float[]) || 
						           fieldInfo [x].FieldType == typeof(bool[]) || 
						           fieldInfo [x].FieldType == typeof(long[]) || fieldInfo [x].FieldType == typeof(ulong[]) ||
						           fieldInfo [x].FieldType == typeof(List<string>) || 
						           fieldInfo [x].FieldType == typeof(List<int>) || fieldInfo [x].FieldType == typeof(List<long>) || fieldInfo [x].FieldType == typeof(List<ulong>) || fieldInfo [x].FieldType == typeof(List<uint>) || 
						           fieldInfo [x].FieldType == typeof(List<float>) || 
						           fieldInfo [x].FieldType == typeof(List<bool>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, string>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, int>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, uint>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, ulong>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, long>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, float>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, bool>)) {
							
							// The listed primitive collections are rebuilt as new instances by the
							// helpers, never merged into the existing field value.
							if(fieldInfo [x].FieldType.IsGenericType) {
								
								fieldInfo [x].SetValue (behaviour, GetPrimitiveGenericCollection(fieldInfo[x], outerDict, JSONableOnly));
								
							} else if(fieldInfo [x].FieldType.IsArray) {
								
								fieldInfo [x].SetValue (behaviour, GetPrimitiveArray(fieldInfo[x], outerDict, JSONableOnly));
								
							}//Array
							
						}//Array
						else if(fieldInfo[x].FieldType.IsArray) {
							
							//Process type here
							Type elemType = fieldInfo[x].FieldType.GetEnumeratedType();
							// Any other array is read from a JSON array of objects, and each
							// element is filled into a fresh instance of the element type.
							List<object> items = outerDict [key] as List<object>;
							
							// The array is sized to the JSON array, so 3 JSON items give a
							// 3-element array, which replaces the old one.
							Array arrayInterface = Array.CreateInstance(elemType, items != null ? items.Count : 0);
							
							
							if(items != null) {
								
								for(int y = 0 ; y < items.Count ; y++) {
									
									//Get drawers
									Dictionary<string,object> drawer = items [y] as Dictionary<string, object>;

									// Each element starts from a default instance, so fields
									// absent from its JSON object keep their constructor defaults.
									object val = System.Activator.CreateInstance(elemType);
									
									// An item that is not a JSON object gives a null drawer.
									// DictionaryToObject then skips every field and stores the
									// plain default instance.
									arrayInterface.SetValue(drawer.DictionaryToObject (val), y);
								}
								
								fieldInfo [x].SetValue (behaviour, arrayInterface);
								
							} else {
								// This message is logged whether or not enableDebug is set, and
								// the field keeps its old value.
								Debug.Log (key + " is empty");
							}
							
							
						}//Generic Type
						else if(fieldInfo[x].FieldType.IsGenericType) {
							
							//Using Generic List
							if (fieldInfo[x].FieldType.GetGenericTypeDefinition () == typeof(List<>)) {

								// The element type builds List<elemType>, which is used only when
								// the field currently holds null.
								Type elemType = fieldInfo[x].FieldType.GetEnumeratedType();
								
								Type objType = typeof(List<>);
								Type constructedType = objType.MakeGenericType (elemType);
								
								List<object> items = outerDict [key] as List<object>;
								IList listInterface = (IList)Activator.CreateInstance (constructedType);
								// An existing list in the field is reused, so any other reference
								// to that list sees the new contents.
								listInterface = fieldInfo [x].GetValue (behaviour) as IList ?? listInterface;

								if (items != null) {

									// The list is cleared only after the JSON value is confirmed
									// to be an array, so a non-array value leaves the old contents
									// in place.
									listInterface.Clear();

									for (int y = 0; y < items.Count; y++) {
									
										//Get drawers
										Dictionary<string,object> drawer = items [y] as Dictionary<string, object>;

										object val = System.Activator.CreateInstance(elemType);

										listInterface.Add(drawer.DictionaryToObject (val));
									}
									
									fieldInfo [x].SetValue (behaviour, listInterface);
									
								} else {
									Debug.Log (key + " is empty");
								}
								
							}
							//Using Generic Dictionary
							else if(fieldInfo[x].FieldType.GetGenericTypeDefinition () == typeof(Dictionary<,>)) {

								// The element type is the dictionary's value type. Keys always
								// come from the JSON object's string keys.
								Type elemType = fieldInfo[x].FieldType.GetGenericArguments()[1];
								
								Type objType = typeof(Dictionary<,>);
								Type constructedType = objType.MakeGenericType (fieldInfo [x].FieldType.GetGenericArguments ());
								
								Dictionary<string, object> items = outerDict [key] as Dictionary<string, object>;
								
								IDictionary dictInterface = (IDictionary)Activator.CreateInstance (constructedType);
								// As with lists, an existing dictionary instance is emptied and
								// refilled in place rather than replaced.
								dictInterface = fieldInfo [x].GetValue (behaviour) as IDictionary ?? dictInterface;
								
								if (items != null) {

									dictInterface.Clear();

									foreach(KeyValuePair<string, object> pair in items) {
									
										//Get drawers
										Dictionary<string,object> drawer = pair.Value as Dictionary<string, object>;

										object val = System.Activator.CreateInstance(elemType);
										// Add cannot meet a duplicate here because keys come from
										// a JSON object's own string-keyed dictionary.
										dictInterface.Add (pair.Key, drawer.DictionaryToObject (val));
										
									}
									
									fieldInfo [x].SetValue (behaviour, dictInterface);
									
								} else {
									Debug.Log (key + " is empty");
								}
								
							}
						} else if(fieldInfo[x].FieldType.IsClass) {
							
							// A nested class field always receives a fresh instance, replacing any
							// object it held. If the JSON value is not an object, that instance
							// stays at its defaults.
							Dictionary<string,object> drawer = outerDict [key] as Dictionary<string, object>;

							object val = System.Activator.CreateInstance (fieldInfo[x].FieldType);
							fieldInfo [x].SetValue (behaviour, drawer.DictionaryToObject (val));
							
						}
						
					} else {
						// Missing keys are only reported when enableDebug is true.
						if(enableDebug) Debug.Log (key + " does not exist in the JSON data");
					}
					
				}//For
				
			}//isProper
		}

		/* 
		 * Converts JSON to new Class Object
		 * */
		public static T JSONToObject<T> (this string json, bool enableDebug = false, bool JSONableOnly = true)
		{
			// Creates a new T and fills it from a JSON object using the same dispatch as
			// JSONToMono. Differences: arrays, lists and dictionaries whose JSON value has the
			// wrong shape are skipped without logging, and invalid or empty JSON returns the
			// default-constructed T.
			T obj = System.Activator.CreateInstance<T> ();

			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.SetField;
			FieldInfo[] fieldInfo = obj.GetType ().GetFields (flags);
			int length = fieldInfo.Length;
			
			//Process Dicionary
			Dictionary<string, object> outerDict = new Dictionary<string, object> ();
			
			// As in JSONToMono, a JSON array or invalid text gives null here, and obj is returned
			// unfilled.
			outerDict = Json.Deserialize (json) as Dictionary<string, object>;

			if (outerDict != null && outerDict.Count > 0) {
				
				for (int x = 0; x < length; x++) {
					
					object[] jsonable = fieldInfo [x].GetCustomAttributes (typeof(JSONableField), true);
					
					JSONableField customKey = null;
					
					if (JSONableOnly) {
						//Does not contain annotation
						if (jsonable.Length < 1)
							continue;

						customKey = (JSONableField)jsonable [0];
					}
					
					string key = customKey != null ? customKey.key : fieldInfo [x].Name;
					
					if (outerDict.ContainsKey (key)) {
						
						// - Primitives
						if (fieldInfo [x].FieldType == typeof(string) || fieldInfo [x].FieldType == typeof(bool)) {
							
							// The value is assigned without conversion, so it must already be a
							// string or bool.
							fieldInfo [x].SetValue (obj, outerDict [key]);
							
						} else if (fieldInfo [x].FieldType == typeof(int)) {
							
							// Convert accepts any parsed numeric type. Out-of-range values throw
							// OverflowException.
							fieldInfo [x].SetValue (obj, Convert.ToInt32 (outerDict [key]));
							
						} else if (fieldInfo [x].FieldType == typeof(uint)) {
							
							fieldInfo [x].SetValue (obj, Convert.ToUInt32 (outerDict [key]));
							
						} else if (fieldInfo [x].FieldType == typeof(long)) {
							
							fieldInfo [x].SetValue (obj, Convert.ToInt64 (outerDict [key]));
							
						} else if (fieldInfo [x].FieldType == typeof(ulong)) {
							
							fieldInfo [x].SetValue (obj, Convert.ToUInt64 (outerDict [key]));
							
						} else if (fieldInfo [x].FieldType == typeof(float)) {
							
							// Parsing the text form accepts floats whether the parser produced an
							// integer or a fractional number.
							fieldInfo [x].SetValue (obj,  float.Parse(outerDict [key].ToString()));
							
						} else if (fieldInfo [x].FieldType == typeof(string[]) || 
						           fieldInfo [x].FieldType == typeof(int[]) || fieldInfo [x].FieldType == typeof(uint[]) || 
						           fieldInfo [x].FieldType == typeof(float[]) || 
						           fieldInfo [x].FieldType == typeof(bool[]) || 
						           fieldInfo [x].FieldType == typeof(long[]) || fieldInfo [x].FieldType == typeof(ulong[]) ||
						           fieldInfo [x].FieldType == typeof(List<string>) || 
						           fieldInfo [x].FieldType == typeof(List<int>) || fieldInfo [x].FieldType == typeof(List<long>) || fieldInfo [x].FieldType == typeof(List<ulong>) || fieldInfo [x].FieldType == typeof(List<uint>) || 
						           fieldInfo [x].FieldType == typeof(List<float>) || 
						           fieldInfo [x].FieldType == typeof(List<bool>) || 

						           fieldInfo [x].FieldType == typeof(Dictionary<string, string>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, int>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, uint>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, ulong>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, long>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, float>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, bool>)) {
							
							if(fieldInfo [x].FieldType.IsGenericType) {
								
								fieldInfo [x].SetValue (obj, GetPrimitiveGenericCollection(fieldInfo[x], outerDict, JSONableOnly));
								
							} else if(fieldInfo [x].FieldType.IsArray) {
								
								// Primitive arrays are rebuilt by GetPrimitiveArray. A JSON null
								// sets the field to null.
								fieldInfo [x].SetValue (obj, GetPrimitiveArray(fieldInfo[x], outerDict, JSONableOnly));
								
							}//Array
							
						}//Array
						else if(fieldInfo[x].FieldType.IsArray) {
							
							//Process type here
							Type elemType = fieldInfo[x].FieldType.GetEnumeratedType();
							List<object> items = outerDict [key] as List<object>;
							// A value that is not a JSON array leaves the field at its constructor
							// value.
							if (items == null) continue;
							
							Array arrayInterface = Array.CreateInstance(elemType, items.Count);
							
							for(int y = 0 ; y < items.Count ; y++) {
								
								//Get drawers
								Dictionary<string,object> drawer = items [y] as Dictionary<string, object>;
								
								object val = System.Activator.CreateInstance(elemType);
								
								arrayInterface.SetValue(drawer.DictionaryToObject (val), y);
							}
							
							fieldInfo [x].SetValue (obj, arrayInterface);
							
						}//Generic Type
						else if(fieldInfo[x].FieldType.IsGenericType) {
							
							//Using Generic List
							if (fieldInfo[x].FieldType.GetGenericTypeDefinition () == typeof(List<>)) {
								
								Type elemType = fieldInfo[x].FieldType.GetEnumeratedType();
								
								Type objType = typeof(List<>);
								Type constructedType = objType.MakeGenericType (elemType);
								
								List<object> items = outerDict [key] as List<object>;
								if (items == null) continue;
								IList listInterface = (IList)Activator.CreateInstance (constructedType);
								// A list created by T's constructor or field initializer is reused
								// and emptied, not replaced.
								listInterface = fieldInfo [x].GetValue (obj) as IList ?? listInterface;
								
								listInterface.Clear();

								for (int y = 0; y < items.Count; y++) {
									
									//Get drawers
									Dictionary<string,object> drawer = items [y] as Dictionary<string, object>;
									
									object val = System.Activator.CreateInstance(elemType);
									
									listInterface.Add(drawer.DictionaryToObject (val));
								}
								
								fieldInfo [x].SetValue (obj, listInterface);
								
							}
							//Using Generic Dictionary
							else if(fieldInfo[x].FieldType.GetGenericTypeDefinition () == typeof(Dictionary<,>)) {
								
								Type elemType = fieldInfo[x].FieldType.GetGenericArguments()[1];
								
								Type objType = typeof(Dictionary<,>);
								Type constructedType = objType.MakeGenericType (fieldInfo [x].FieldType.GetGenericArguments ());
								
								Dictionary<string, object> items = outerDict [key] as Dictionary<string, object>;
								// A value that is not a JSON object leaves the dictionary field as
								// constructed.
								if (items == null) continue;
								
								IDictionary dictInterface = (IDictionary)Activator.CreateInstance (constructedType);
								dictInterface = fieldInfo [x].GetValue (obj) as IDictionary ?? dictInterface;
								
								dictInterface.Clear();

								foreach(KeyValuePair<string, object> pair in items) {
									
									//Get drawers
									Dictionary<string,object> drawer = pair.Value as Dictionary<string, object>;
									
									object val = System.Activator.CreateInstance(elemType);
									dictInterface.Add (pair.Key, drawer.DictionaryToObject (val));
									
								}
									
								fieldInfo [x].SetValue (obj, dictInterface);
								
							}
						} else if(fieldInfo[x].FieldType.IsClass) {
							
							Dictionary<string,object> drawer = outerDict [key] as Dictionary<string, object>;
							
							object val = System.Activator.CreateInstance (fieldInfo[x].FieldType);
							
							// A value that is not a JSON object still replaces the field with a
							// default instance.
							fieldInfo [x].SetValue (obj, drawer.DictionaryToObject (val));
							
						}
						
					} else {
						if(enableDebug) Debug.Log (key + " does not exist in the JSON data");
					}
					
				}//For

			}//isProper

			// For a value-type T, the fields were set through boxing, so whether they stick
			// depends on SetValue writing to the boxed copy. Reference types are filled directly.
			return obj;
		}

		/// <summary>
		/// Parses a top-level JSON array into a T[] with one slot per item. It returns null when
		/// the text is not a non-empty array.
		/// </summary>
		public static T[] JSONListToObjects<T> (this string json, bool JSONableOnly = true)
		{
			T[] objs = null;

			//Process Dicionary
			List<object> outerList = new List<object> ();
			
			// The as-cast accepts only a JSON array at the top level. A JSON object gives null.
			outerList = Json.Deserialize (json) as List<object>;

			if (outerList != null && outerList.Count > 0) {
				// The result length always equals the JSON item count, including items that are
				// skipped below.
				objs = new T[outerList.Count];

				for(int x = 0 ; x < outerList.Count ; x++) {
					T obj = System.Activator.CreateInstance<T> ();

					Dictionary<string,object> each = new Dictionary<string, object>();

					each = outerList [x] as Dictionary<string,object>;

					// Items that are not non-empty objects leave their slot at default(T). For
					// example [{"a":1}, 5, {}] gives an array of length 3 in which only index 0 is
					// filled.
					if(each != null && each.Count > 0) {
						objs[x] = (T)each.DictionaryToObject (obj, JSONableOnly);
					}
				}
			}

			// Returns null, not an empty array, for an empty JSON array.
			return objs;
		}

		/// <summary>
		/// Reads the array stored under lookUpKey in a top-level JSON object. It returns null when
		/// the key is missing, the value is not an array, or the object is empty.
		/// </summary>
		public static T[] JSONListToObjects<T> (this string json, string lookUpKey, bool enableDebug = false, bool JSONableOnly = true)
		{
			T[] objs = null;
			//Process Dicionary
			Dictionary<string, object> outerDict = new Dictionary<string, object> ();
			
			outerDict = Json.Deserialize (json) as Dictionary<string, object>;
			
			if (outerDict != null && outerDict.Count > 0) {
				
				if(outerDict.ContainsKey (lookUpKey)) {
					List<object> outerList = new List<object>();

					// A non-array value under the key gives null here, and the method then returns
					// null.
					outerList = outerDict[lookUpKey] as List<object>;

					if (outerList != null) {
						// As in the other overload, skipped items leave default(T) gaps, so the
						// length always matches the JSON array.
						objs = new T[outerList.Count];
						
						for(int x = 0 ; x < outerList.Count ; x++) {
							T obj = System.Activator.CreateInstance<T> ();
							
							Dictionary<string,object> each = new Dictionary<string, object>();
							
							each = outerList [x] as Dictionary<string,object>;
							
							if(each != null && each.Count > 0) {
								objs[x] = (T)each.DictionaryToObject (obj, JSONableOnly);
							}
						}
					}
				} else {
					// A missing key is only logged when enableDebug is true.
					if(enableDebug) Debug.Log (lookUpKey + " does not exist in the JSON data");
				}
			}
			
			return objs;
		}

		/// <summary>
		/// Works like the keyed JSONListToObjects but returns a List&lt;T&gt;, and items that are
		/// not non-empty objects are dropped instead of leaving gaps.
		/// </summary>
		public static List<T> JSONListToGenericList<T> (this string json, string lookUpKey, bool enableDebug = false, bool JSONableOnly = true)
		{
			// The list is created up front, so every failure path returns an empty list, never
			// null.
			List<T> objs = new List<T>();

			//Process Dicionary
			Dictionary<string, object> outerDict = new Dictionary<string, object> ();
			
			outerDict = Json.Deserialize (json) as Dictionary<string, object>;
			
			if (outerDict != null && outerDict.Count > 0) {
				
				if(outerDict.ContainsKey (lookUpKey)) {
					List<object> outerList = new List<object>();
					
					outerList = outerDict[lookUpKey] as List<object>;
					
					if (outerList != null) {
						
						for(int x = 0 ; x < outerList.Count ; x++) {
							T obj = System.Activator.CreateInstance<T> ();
							
							Dictionary<string,object> each = new Dictionary<string, object>();
							
							each = outerList [x] as Dictionary<string,object>;
							
							if(each != null && each.Count > 0) {
								// Only filled items are added, so [{"a":1}, 5, {}] gives a list of
								// count 1.
								objs.Add((T)each.DictionaryToObject (obj, JSONableOnly));
							}
						}
					}
				} else {
					if(enableDebug) Debug.Log (lookUpKey + " does not exist in the JSON data");
				}
			}
			
			return objs;
		}

		/// <summary>
		/// Fills toObject's public fields from an already parsed JSON object and returns the same
		/// instance. It is the recursive step every deserializer uses for nested objects and
		/// elements. For a boxed struct, only the returned box carries the values, so callers must
		/// use the return value.
		/// </summary>
		public static object DictionaryToObject (this Dictionary<string, object> dic, object toObject, bool JSONableOnly = true)
		{
			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField | BindingFlags.SetField;
			FieldInfo[] fieldInfo = toObject.GetType().GetFields (flags);
			int length = fieldInfo.Length;
			
			//Process Dicionary
			Dictionary<string, object> outerDict = dic;
			
			// A null dic is allowed: the fields are skipped and toObject comes back unchanged,
			// which is how non-object JSON items become default instances.
			if (outerDict != null && outerDict.Count > 0) {
				
				for (int x = 0; x < length; x++) {

					object[] jsonable = fieldInfo [x].GetCustomAttributes (typeof(JSONableField), true);
					
					JSONableField customKey = null;
					
					if (JSONableOnly) {
						//Does not contain annotation
						if (jsonable.Length < 1)
							continue;

						customKey = (JSONableField)jsonable [0];
					}
					
					string key = customKey != null ? customKey.key : fieldInfo [x].Name;

					if (outerDict.ContainsKey (key)) {
						
						// - Primitives
						if (fieldInfo [x].FieldType == typeof(string) || fieldInfo [x].FieldType == typeof(bool)) {
							
							// Same conversions as JSONToObject: string and bool are assigned
							// directly, and integers go through Convert with range checks.
							fieldInfo [x].SetValue (toObject, outerDict [key]);
							
						} else if (fieldInfo [x].FieldType == typeof(int)) {
							
							fieldInfo [x].SetValue (toObject, Convert.ToInt32 (outerDict [key]));
							
						} else if (fieldInfo [x].FieldType == typeof(uint)) {
							
							fieldInfo [x].SetValue (toObject, Convert.ToUInt32 (outerDict [key]));
							
						} else if (fieldInfo [x].FieldType == typeof(long)) {
							
							fieldInfo [x].SetValue (toObject, Convert.ToInt64 (outerDict [key]));
							
						} else if (fieldInfo [x].FieldType == typeof(ulong)) {
							
							fieldInfo [x].SetValue (toObject, Convert.ToUInt64 (outerDict [key]));
							
						} else if (fieldInfo [x].FieldType == typeof(float)) {
							
							// Float text is parsed with float.Parse, which follows the current
							// culture's number format.
							fieldInfo [x].SetValue (toObject,  float.Parse(outerDict [key].ToString()));
							
						} else if (fieldInfo [x].FieldType == typeof(string[]) || 
						           fieldInfo [x].FieldType == typeof(int[]) || fieldInfo [x].FieldType == typeof(uint[]) || 
						           fieldInfo [x].FieldType == typeof(float[]) || 
						           fieldInfo [x].FieldType == typeof(bool[]) || 
						           fieldInfo [x].FieldType == typeof(long[]) || fieldInfo [x].FieldType == typeof(ulong[]) ||
						           fieldInfo [x].FieldType == typeof(List<string>) || 
						           fieldInfo [x].FieldType == typeof(List<int>) || fieldInfo [x].FieldType == typeof(List<long>) || fieldInfo [x].FieldType == typeof(List<ulong>) || fieldInfo [x].FieldType == typeof(List<uint>) || 
						           fieldInfo [x].FieldType == typeof(List<float>) || 
						           fieldInfo [x].FieldType == typeof(List<bool>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, string>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, int>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, uint>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, ulong>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, long>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, float>) || 
						           fieldInfo [x].FieldType == typeof(Dictionary<string, bool>)) {
							
							if(fieldInfo [x].FieldType.IsGenericType) {
								
								fieldInfo [x].SetValue (toObject, GetPrimitiveGenericCollection(fieldInfo[x], outerDict, JSONableOnly));
								
							} else if(fieldInfo [x].FieldType.IsArray) {
								
								fieldInfo [x].SetValue (toObject, GetPrimitiveArray(fieldInfo[x], outerDict, JSONableOnly));
								
							}//Array
							
						}//Array
						else if(fieldInfo[x].FieldType.IsArray) {
							
							//Process type here
							Type elemType = fieldInfo[x].FieldType.GetEnumeratedType();
							List<object> items = outerDict [key] as List<object>;
							// Wrong-shaped values are skipped, leaving whatever the instance's
							// constructor set.
							if (items == null) continue;
							
							Array arrayInterface = Array.CreateInstance(elemType, items.Count);
							
							
							for(int y = 0 ; y < items.Count ; y++) {
								
								//Get drawers
								Dictionary<string,object> drawer = items [y] as Dictionary<string, object>;
								
								object val = System.Activator.CreateInstance(elemType);
								
								// Nested elements are always filled with JSONableOnly true,
								// whatever this call received, so only attributed fields of the
								// element type are read.
								arrayInterface.SetValue(drawer.DictionaryToObject (val, true), y);
							}
							
							fieldInfo [x].SetValue (toObject, arrayInterface);
							
							
						}//Generic Type
						else if(fieldInfo[x].FieldType.IsGenericType) {
							
							//Using Generic List
							if (fieldInfo[x].FieldType.GetGenericTypeDefinition () == typeof(List<>)) {
								
								Type elemType = fieldInfo[x].FieldType.GetEnumeratedType();
								
								Type objType = typeof(List<>);
								Type constructedType = objType.MakeGenericType (elemType);
								
								List<object> items = outerDict [key] as List<object>;
								if (items == null) continue;
								// Unlike the top-level deserializers, a fresh list is always built
								// here, so the field receives a new instance.
								IList listInterface = (IList)Activator.CreateInstance (constructedType);
								
								listInterface.Clear();

								for (int y = 0; y < items.Count; y++) {
									
									//Get drawers
									Dictionary<string,object> drawer = items [y] as Dictionary<string, object>;
									
									object val = System.Activator.CreateInstance(elemType);
									
									listInterface.Add(drawer.DictionaryToObject (val, true));
								}
								
								fieldInfo [x].SetValue (toObject, listInterface);
								
							}
							//Using Generic Dictionary
							else if(fieldInfo[x].FieldType.GetGenericTypeDefinition () == typeof(Dictionary<,>)) {
								
								Type elemType = fieldInfo[x].FieldType.GetGenericArguments()[1];
								
								Type objType = typeof(Dictionary<,>);
								Type constructedType = objType.MakeGenericType (fieldInfo [x].FieldType.GetGenericArguments ());
								
								Dictionary<string, object> items = outerDict [key] as Dictionary<string, object>;
								// A value that is not a JSON object leaves the dictionary field as
								// constructed.
								if (items == null) continue;
								
								IDictionary dictInterface = (IDictionary)Activator.CreateInstance (constructedType);
								
								dictInterface.Clear();

								foreach(KeyValuePair<string, object> pair in items) {
									
									//Get drawers
									Dictionary<string,object> drawer = pair.Value as Dictionary<string, object>;
									
									object val = System.Activator.CreateInstance(elemType);
									dictInterface.Add (pair.Key, drawer.DictionaryToObject (val, true));
									
								}
								
								// A new dictionary instance replaces the field's previous one.
								fieldInfo [x].SetValue (toObject, dictInterface);
								
							}
						} else if(fieldInfo[x].FieldType.IsClass) {
							
							Dictionary<string,object> drawer = outerDict [key] as Dictionary<string, object>;
							
							object val = System.Activator.CreateInstance (fieldInfo[x].FieldType);
							
							// Nested objects also always use JSONableOnly true. A non-object value
							// yields a default instance.
							fieldInfo [x].SetValue (toObject, drawer.DictionaryToObject (val, true));
							
						}
						
					}
					
				}//For
				
			}//isProper

			// The same reference that was passed in is returned, which lets callers write
			// (T)dict.DictionaryToObject(obj).
			return toObject;
		}

		//For List<string> | List<int> | List<uint> | List<long> | List<ulong> | List<float> | List<bool> | Dictionary<string, T>
		public static object GetPrimitiveGenericCollection(FieldInfo field, Dictionary<string, object> data, bool JSONableOnly = true)
		{
			// Builds a new list or string-keyed dictionary of primitives from the JSON value
			// stored under the field's key. It returns null for a JSON null or for an unsupported
			// field type. Each list branch converts every item separately, so one bad item throws
			// for the whole field.
			object[] jsonable = field.GetCustomAttributes (typeof(JSONableField), true);
			
			JSONableField customKey = null;
			
			// This matches the callers' key rule: the attribute key applies only while
			// JSONableOnly is true.
			if (JSONableOnly && jsonable.Length > 0) {
				customKey = (JSONableField)jsonable [0];
			}
			
			string key = customKey != null ? customKey.key : field.Name;
			// The indexer throws KeyNotFoundException when the key is absent, so every caller
			// checks ContainsKey first. A JSON null returns null, which clears the field.
			if (data [key] == null) return null;
			
			if(field.FieldType == typeof(List<string>)) {
				
				List<string> listOfValues = new List<string>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					// Every item is turned into text, so [1, true] becomes the strings "1" and
					// "True".
					listOfValues.Add (obj.ToString());
				}
				
				return listOfValues;
				
			} else if(field.FieldType == typeof(List<int>)) {
				
				List<int> listOfValues = new List<int>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					// Integers are parsed from their text form. For example 3 becomes "3" and then
					// 3, while 3.5 becomes "3.5", which throws FormatException.
					listOfValues.Add ( System.Convert.ToInt32(obj.ToString()));
				}
				
				return listOfValues;
				
			} else if(field.FieldType == typeof(List<uint>)) {
				
				List<uint> listOfValues = new List<uint>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					// An unsigned parse throws OverflowException for negative values such as -1.
					listOfValues.Add ( System.Convert.ToUInt32(obj.ToString()));
				}
				
				return listOfValues;
				
			} else if(field.FieldType == typeof(List<long>)) {
				
				List<long> listOfValues = new List<long>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					listOfValues.Add ( System.Convert.ToInt64(obj.ToString()));
				}
				
				return listOfValues;
				
			} else if(field.FieldType == typeof(List<ulong>)) {
				
				List<ulong> listOfValues = new List<ulong>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					listOfValues.Add ( System.Convert.ToUInt64(obj.ToString()));
				}
				
				return listOfValues;
				
			} else if(field.FieldType == typeof(List<float>)) {
				
				List<float> listOfValues = new List<float>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					// Fractional and integer JSON numbers are both accepted through their text
					// form.
					listOfValues.Add (float.Parse(obj.ToString()));
				}
				
				return listOfValues;
				
			} else if(field.FieldType == typeof(List<bool>)) {
				
				List<bool> listOfValues = new List<bool>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					// Items are cast directly, so any item that is not a JSON boolean throws
					// InvalidCastException.
					listOfValues.Add ((bool)obj);
				}
				
				return listOfValues;
				
			} else if(field.FieldType.GetGenericTypeDefinition () == typeof(Dictionary<,>)) {
				
				// field.FieldType is already the closed Dictionary<string, V>, so it can be
				// instantiated directly.
				IDictionary dictOfValues = (IDictionary)Activator.CreateInstance (field.FieldType);
				Type valueType = field.FieldType.GetGenericArguments () [1];
				
				Dictionary<string, object> items = data [key] as Dictionary<string, object>;
				
				foreach(KeyValuePair<string, object> pair in items) {
					// Each value is converted to the dictionary's value type. For example {"hp":
					// 10} read into Dictionary<string, int> stores ChangeType(10, int), which is
					// 10.
					dictOfValues.Add (pair.Key, Convert.ChangeType (pair.Value, valueType));
				}
				
				return dictOfValues;
				
			}//Dictionary
			
			// Reached only for generic field types other than the listed lists and dictionaries.
			return null;
		}

		//For string[] | int[] | uint[] | long[] | ulong[] | float[] | bool[]
		public static object GetPrimitiveArray(FieldInfo field, Dictionary<string, object> data, bool JSONableOnly = true)
		{
			// Array counterpart of GetPrimitiveGenericCollection. It collects converted items into
			// a List and returns ToArray(), so the result is always a new array sized to the JSON
			// array, with the same conversion rules per element type.
			object[] jsonable = field.GetCustomAttributes (typeof(JSONableField), true);
			
			JSONableField customKey = null;
			
			if (JSONableOnly && jsonable.Length > 0) {
				customKey = (JSONableField)jsonable [0];
			}
			
			string key = customKey != null ? customKey.key : field.Name;
			// A JSON null returns null. A missing key throws, which the callers avoid by checking
			// ContainsKey first.
			if (data [key] == null) return null;
			
			if(field.FieldType == typeof(string[])) {
				
				List<string> listOfValues = new List<string>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					// Items become text, so numbers and booleans are accepted into a string array.
					listOfValues.Add (obj.ToString());
				}
				
				string[] arr = listOfValues.ToArray();
				
				return arr;
				
			} else if(field.FieldType == typeof(int[])) {
				
				List<int> listOfValues = new List<int>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					// Fractional items throw FormatException, because the text form is parsed as
					// an integer.
					listOfValues.Add (System.Convert.ToInt32(obj.ToString()));
				}
				
				int[] arr = listOfValues.ToArray();
				
				return arr;
				
			} else if(field.FieldType == typeof(uint[])) {
				
				List<uint> listOfValues = new List<uint>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					listOfValues.Add (System.Convert.ToUInt32(obj.ToString()));
				}
				
				uint[] arr = listOfValues.ToArray();
				
				return arr;
				
			} else if(field.FieldType == typeof(long[])) {
				
				List<long> listOfValues = new List<long>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					listOfValues.Add (System.Convert.ToInt64(obj.ToString()));
				}
				
				long[] arr = listOfValues.ToArray();
				
				return arr;
				
			} else if(field.FieldType == typeof(ulong[])) {
				
				List<ulong> listOfValues = new List<ulong>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					listOfValues.Add (System.Convert.ToUInt64(obj.ToString()));
				}
				
				ulong[] arr = listOfValues.ToArray();
				
				return arr;
				
			} else if(field.FieldType == typeof(float[])) {
				
				List<float> listOfValues = new List<float>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					listOfValues.Add (float.Parse(obj.ToString()));
				}
				
				float[] arr = listOfValues.ToArray();
				
				return arr;
				
			} else if(field.FieldType == typeof(bool[])) {
				
				List<bool> listOfValues = new List<bool>();
				
				List<object> items = data [key] as List<object>;
				
				foreach(object obj in items) {
					// Every item must be a JSON boolean, otherwise the cast throws.
					listOfValues.Add ((bool)obj);
				}
				
				bool[] arr = listOfValues.ToArray();
				
				return arr;
			}
			
			// Reached only for array types outside the seven listed ones. Callers only pass those
			// seven, so it acts as a fallback.
			return null;
		}
	}//JSONExtension
}//NameSpace
