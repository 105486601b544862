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

	/// <summary>
	/// Attaches the label of a gas result to an enum member; read back with GetAttribute.
	/// </summary>
	public class GasInfoAttribute : Attribute {

		public string Name { get; }

		public GasInfoAttribute(string name) {
			Name = name;
		}
	}

	/// <summary>
	/// Attaches the stored key to a filter strategy; FromString maps a stored key back.
	/// </summary>
	public class FilterStrategyAttribute : Attribute {

		public string AsString { get; }

		public FilterStrategyAttribute(string asString) {
			AsString = asString;
		}

		public static Models.FilterStrategy FromString(string asString) {
			foreach (Models.FilterStrategy strategy in Enum.GetValues(typeof(Models.FilterStrategy))) {
				if (strategy.GetAttribute<FilterStrategyAttribute>().AsString == asString) return strategy;
			}
			throw new ArgumentException($"Unknown filter strategy: '{asString}'");
		}
	}
}
