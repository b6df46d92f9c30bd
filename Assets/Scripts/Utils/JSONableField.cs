using System;

namespace JalsaLio
{
	/// <summary>
	/// Marks a field as JSONable under the given JSON key (read by JSONExtension).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class JSONableField : Attribute
	{
		/// <summary>
		/// JSON name for this member; it can differ from the C# member name.
		/// </summary>
		public string key;

		public JSONableField (string key)
		{
			this.key = key;
		}
	}
}
