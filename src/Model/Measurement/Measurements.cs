using System.Collections.Generic;
using System.IO;
using IRwin.Tools;

namespace IRwin.Model.Measurement
{
    /// <summary>
    /// Interface of a measurement.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    interface IMeasurement<T> : IEnumerable<T>
    {
        /// <summary>
        /// A list of parsed data from a measurement file.
        /// </summary>
        List<T> Items { get; }
    }

    /// <summary>
    /// Class for getting the data from a measurement format.
    /// </summary>
    static class Measurements
    {
        /// <summary>
        /// Create a new classifier from a IRwinMeasrement file path.
        /// </summary>
        /// <param name="measurementFile"></param>
        /// <returns></returns>
        public static IClassifier NewClassifier(string measurementFile)
        {
            return Classifier.FromFile(measurementFile);
        }

        /// <summary>
        /// Create a new classifier from a IRwinMeasrement stream.
        /// </summary>
        /// <param name="measurementStream"></param>
        /// <returns></returns>
        public static IClassifier NewClassifier(Stream measurementStream)
        {
            return Classifier.FromStream(measurementStream);
        }

        /// <summary>
        /// Create a new format builder.
        /// </summary>
        /// <returns></returns>
        public static IFormatBuilder NewIFormatBuilder()
        {
            return new Format.Builder();
        }

        /// <summary>
        /// Create a new measurement builder. Where T indicates the wanted datatype of the measurement.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns> A new measurement builder</returns>
        public static IMeasurementBuilder<T> NewMeasurementBuilder<T>()
        {
            return new MeasurementBuilder<T>();
        }

        /// <summary>
        /// Parse a format into a measurement, where T indicates the wanted datatype of the measurements. 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="format"> A IRwin_Viewer format.</param>
        /// <param name="producer"> A measurement row producer.</param>
        /// <returns> A measurement</returns>
        public static IMeasurement<T> ParseFormat<T>(IFormat format, IItemProducer<T> producer)
        {
            // A format without a data definition row yields an empty measurement, not an error.
            return Parser.FromIFormat(format).GetMeasurement(producer);
        }
    }

}
