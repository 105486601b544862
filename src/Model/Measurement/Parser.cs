using System.Collections.Generic;
using IRwin.Tools;

namespace IRwin.Model.Measurement
{
    /// <summary>
    /// Parses the data rows of a format into a measurement.
    /// </summary>
    internal sealed class Parser : IParser
    {
        private readonly IFormat format;

        private Parser(IFormat format)
        {
            this.format = ValidationUtil.RequireNonNull(format);
        }

        /// <summary>
        /// Create a parser for a format.
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public static IParser FromIFormat(IFormat format)
        {
            return new Parser(format);
        }

        /// <summary>
        /// Produce a measurement from all rows following the data definition row.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="producer"></param>
        /// <returns></returns>
        public IMeasurement<T> GetMeasurement<T>(IItemProducer<T> producer)
        {
            // Without a definition row there is no known start of data, so nothing is parsed.
            if (!format.HasDataDefinitionRow())
            {
                return Measurements.NewMeasurementBuilder<T>().Build();
            }

            IMeasurementBuilder<T> builder = Measurements.NewMeasurementBuilder<T>();
            List<List<string>> fileData = format.File();
            int firstDataRowIndex = format.DataDefinitionRowIndex() + 1;
            // Everything after the definition row is treated as data, including any blank,
            // redundant or calibration rows found there; skipping them is left to the producer.
            List<List<string>> dataRows = fileData.GetRange(firstDataRowIndex, fileData.Count - firstDataRowIndex);

            producer.Init(format.HeaderColumnIndexes(), format.LELLevel());

            int rowNumber = 1;
            foreach (List<string> row in dataRows)
            {
                T item;
                // The number passed is the zero-based file index plus one. Example: definition row
                // at 4 gives first data row 5 and number 6.
                if (producer.Produce(rowNumber + firstDataRowIndex, row, out item))
                {
                    builder.AddItem(item);
                }
                rowNumber++;
            }

            return builder.Build();
        }
    }
}
