/*
 * Fluent builder: AddItem returns the builder for chaining, and Build yields an IMeasurement<T>.
 */
namespace IRwin.Model.Measurement
{
    internal interface IMeasurementBuilder<T>
    {
        IMeasurementBuilder<T> AddItem(T item);
        IMeasurement<T> Build();
    }
}
