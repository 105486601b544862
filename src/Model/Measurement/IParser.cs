/*
 * A parser builds an IMeasurement<T> through an item producer; Produce's Boolean result reports
 * whether it filled val, in the usual try pattern.
 */
using System;
using System.Collections.Generic;

namespace IRwin.Model.Measurement
{
    internal interface IParser
    {
        IMeasurement<T> GetMeasurement<T>(IItemProducer<T> producer);
    }

    internal interface IItemProducer<T>
    {
        void Init(Dictionary<DataHeader, int> headerIndexes, IRwinModel.LEL_LEVEL lelLevel);
        Boolean Produce(Int32 id, List<String> data, out T val);
    }
}
