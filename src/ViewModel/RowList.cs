/*
 * Adapts log rows into objects a data grid can show as columns. RowList wraps any sequence of
 * source rows, and its enumerator builds a new grid row from the current source row each time
 * Current is read, so nothing is cached. GridRow.Produce chooses the grid row class from the
 * requested type; it builds only LogGridRow and returns null for any other type. LogGridRow
 * formats date, time, GPS and gas values, showing a missing value as an empty string, -1 or NaN.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using IRwin.Model;
using IRwin.Model.IRwinFiles;
using IRwin.Properties;

namespace IRwin.ViewModel
{
    public abstract class GridRow<R>
    {
        protected R sourceRow;

        public GridRow(R sourceRow)
        {
            this.sourceRow = sourceRow;
        }

        public static GridRow<O> Produce<O>(Type rowType, IRwinLogRow row)
        {
            if (rowType == typeof(LogGridRow))
                return new LogGridRow(row) as GridRow<O>;
            return null;
        }
    }

    public class LogGridRow : GridRow<IRwinLogRow>
    {
        /// <summary>
        /// A row without a DateTime shows an empty date and time.
        /// </summary>
        public string Date => sourceRow.DateTime?.ToString("yyyy-MM-dd") ?? "";

        public string Time => sourceRow.DateTime?.ToString("HH:mm:ss") ?? "";

        /// <summary>
        /// The GPS status value is used as an index into the translated status texts.
        /// </summary>
        public string GPSStatus => sourceRow.GpsFix.Status.HasValue ? IRwinModel.TranslatedGpsStatuses[(int)sourceRow.GpsFix.Status.Value] : "";

        /// <summary>
        /// -1 marks a missing satellite count, and NaN marks missing coordinates.
        /// </summary>
        public int SatelliteCount => sourceRow.GpsFix.SatelliteCount.GetValueOrDefault(-1);

        public double Latitude => sourceRow.GpsFix.Latitude.GetValueOrDefault(double.NaN);

        public double Longitude => sourceRow.GpsFix.Longitude.GetValueOrDefault(double.NaN);

        public double Altitude => sourceRow.GpsFix.Altitude.GetValueOrDefault(double.NaN);

        public string Mode => Models.IrwinCommunication.IRWinModes.Get(sourceRow.Mode).Text;

        /// <summary>
        /// A missing cell and a cell holding null both become NaN.
        /// </summary>
        public double CH4 => sourceRow.DataCells.TryGetValue(IRwinLogFile.DATA_COLUMNS.CH4, out var val) ? val.GetValueOrDefault(double.NaN) : double.NaN;

        /// <summary>
        /// The Ch4Unit value is used as an index into the translated unit names.
        /// </summary>
        public string CH4_UNIT => IRwinModel.TranslatedCh4Units[(int)sourceRow.Ch4Unit] ?? "";

        /// <summary>
        /// Text made of the number, a space and the ppm label; a missing value prints as NaN
        /// followed by the label.
        /// </summary>
        public string CH4_PPM => $"{(sourceRow.DataCells.TryGetValue(IRwinLogFile.DATA_COLUMNS.CH4_PPM, out var val) ? val.GetValueOrDefault(double.NaN) : double.NaN)} {strings.fv_ppm}";

        /// <summary>
        /// Numeric value that the viewer uses as the sort path of the CH4 column.
        /// </summary>
        public double CH4_PPM_RAW => sourceRow.DataCells.TryGetValue(IRwinLogFile.DATA_COLUMNS.CH4_PPM_RAW, out var val) ? val.GetValueOrDefault(double.NaN) : double.NaN;

        public double CO2 => sourceRow.DataCells.TryGetValue(IRwinLogFile.DATA_COLUMNS.CO2, out var val) ? val.GetValueOrDefault(double.NaN) : double.NaN;

        public double O2 => sourceRow.DataCells.TryGetValue(IRwinLogFile.DATA_COLUMNS.O2, out var val) ? val.GetValueOrDefault(double.NaN) : double.NaN;

        public double H2S => sourceRow.DataCells.TryGetValue(IRwinLogFile.DATA_COLUMNS.H2S, out var val) ? val.GetValueOrDefault(double.NaN) : double.NaN;

        public double CO => sourceRow.DataCells.TryGetValue(IRwinLogFile.DATA_COLUMNS.CO, out var val) ? val.GetValueOrDefault(double.NaN) : double.NaN;

        public double C2H6 => sourceRow.DataCells.TryGetValue(IRwinLogFile.DATA_COLUMNS.C2H6, out var val) ? val.GetValueOrDefault(double.NaN) : double.NaN;

        public LogGridRow(IRwinLogRow sourceRow) : base(sourceRow) { }
    }

    public class RowList<I, O> : IEnumerable<O> where I : IRwinLogRow where O : GridRow<I>
    {
        public class Enumerator : IEnumerator<O>
        {

            IEnumerator<I> source;

            public Enumerator(IEnumerator<I> source)
            {
                this.source = source;
            }

            /// <summary>
            /// Calls Produce with typeof(O) and casts the result, creating a new object on every
            /// read.
            /// </summary>
            public O Current => (O)GridRow<I>.Produce<I>(typeof(O), source.Current);

            object IEnumerator.Current => Current;

            /// <summary>
            /// Only drops the reference to the source enumerator.
            /// </summary>
            public void Dispose()
            {
                source = null;
            }

            public bool MoveNext()
            {
                return source.MoveNext();
            }

            public void Reset()
            {
                source.Reset();
            }
        }
        readonly IEnumerable<I> dataList;
        
        public RowList(IEnumerable<I> dataList)
        {
            this.dataList = dataList;
        }
        
        /// <summary>
        /// Each call starts a fresh pass over the wrapped sequence.
        /// </summary>
        public IEnumerator<O> GetEnumerator()
        {
            return new Enumerator(dataList.GetEnumerator());
        }
        
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
