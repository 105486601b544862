/*
 * Factory for headers that derive from BaseFileHeader, exposing CanProduce beside Produce.
 */
using System;

namespace IRwin.Model.IRwinFiles
{
    public interface IHeaderFactory<H> where H : BaseFileHeader
    {
        Boolean CanProduce { get; }
        H Produce();
    }    
}
