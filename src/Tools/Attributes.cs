using System;

namespace IRwin.Tools
{
	/// <summary>
	/// Attaches display text to an enum member; GetAsString reads it back.
	/// </summary>
	public class NameAttribute : Attribute {
		
		public string AsString { get; }

		public NameAttribute(string asString) {
			AsString = asString;
		}
	}
}
