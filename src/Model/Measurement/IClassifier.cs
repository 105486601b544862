/*
 * A classifier yields an IFormat, which describes a file held as a list of string lists together
 * with its layout: header column indexes, the LEL level and row indexes for blank, redundant and
 * last-calibration rows and for the data definition row. The list-valued parts are paired with Has
 * flags. IFormatBuilder builds that description fluently, each Add or Set returning the builder so
 * that calls chain up to Build.
 */
using System;
using System.Collections.Generic;

namespace IRwin.Model.Measurement
{
    internal interface IClassifier
    {
        IFormat GetFormat();
    }

    internal interface IFormat
    {
        List<List<String>> File();
        Dictionary<DataHeader, Int32> HeaderColumnIndexes();
        IRwinModel.LEL_LEVEL LELLevel();
        Boolean HasBlankRows();
        List<Int32> BlankRowsIndexes();
        Boolean HasRedundantRows();
        List<Int32> RedundantRowsIndexes();
        Boolean HasDataDefinitionRow();
        List<Int32> LastCalibrationRowsIndexes();
        Boolean HasLastCalibrationRows();
        Int32 DataDefinitionRowIndex();
    }

    internal interface IFormatBuilder
    {
        IFormatBuilder AddFile(List<List<String>> fileData);
        IFormatBuilder AddHeaderColumnIndexes(Dictionary<DataHeader, Int32> indexes);
        IFormatBuilder SetLelLevel(IRwinModel.LEL_LEVEL level);
        IFormatBuilder AddBlankRowIndex(Int32 index);
        IFormatBuilder AddBlankRowsIndexes(List<Int32> indexes);
        IFormatBuilder AddRedundantRowIndex(Int32 index);
        IFormatBuilder AddRedundantRowsIndexes(List<Int32> indexes);

        /// <summary>
        /// Takes a single index, matching the single DataDefinitionRowIndex value on IFormat,
        /// whereas blank and redundant rows can be added one at a time or as a list.
        /// </summary>
        IFormatBuilder AddDataDefinitionRowIndex(Int32 index);

        IFormatBuilder AddLastCalibrationRowIndex(Int32 index);

        IFormat Build();
    }

}
