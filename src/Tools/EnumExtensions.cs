/*
 * Reads one attribute of a chosen type from an enum member's field, and the text of its
 * NameAttribute.
 */
using System;
using System.Linq;

namespace IRwin.Tools
{
	public static class EnumExtensions {
		public static TAttribute GetAttribute<TAttribute>(this Enum source) where TAttribute: Attribute {
			var type = source.GetType();
			var name = Enum.GetName(type, source);
			// Single throws when the member carries none, or more than one, attribute of that
			// type.
			return type
				.GetField(name)
				.GetCustomAttributes(false)
				.OfType<TAttribute>()
				.Single();
		}
		
		public static string GetAsString(this Enum source)
			=> source.GetAttribute<NameAttribute>().AsString;
	}
}
