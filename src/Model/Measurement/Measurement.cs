/*
 * Collects items through a builder that passes each one through RequireNonNull, then wraps the
 * builder's list in an enumerable measurement.
 */
using System.Collections;
using System.Collections.Generic;
using IRwin.Tools;

namespace IRwin.Model.Measurement
{
    internal sealed class MeasurementBuilder<T> : IMeasurementBuilder<T>
    {
        internal readonly List<T> Items = new List<T>();

        public IMeasurementBuilder<T> AddItem(T item)
        {
            Items.Add(item.RequireNonNull());
            return this;
        }

        public IMeasurement<T> Build() => Measurement<T>.NewInstance(this);
    }

    internal sealed class Measurement<T> : IMeasurement<T>
    {
        private readonly List<T> items;

        private Measurement(MeasurementBuilder<T> builder)
        {
            // The measurement keeps the builder's own list, so items added to the builder after
            // Build also appear here.
            items = builder.Items;
        }

        public static IMeasurement<T> NewInstance(MeasurementBuilder<T> builder) => new Measurement<T>(builder);

        public List<T> Items => items;

        public IEnumerator<T> GetEnumerator()          => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator()        => GetEnumerator();
    }
}
