using System;
using System.Collections.Generic;
using IRwin.Models.IrwinCommunication;
using static IRwin.Model.IRwinModel;

namespace IRwin.Model.IRwinFiles
{

    /// <summary>
    /// Interface to be implemented when header factory with a base header should be implemented
    /// The IRwinFile Header factories references the base header factory
    /// </summary>
    public class BaseHeaderFactory : IHeaderFactory<BaseFileHeader>
    {
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public IRWinComponentsVersions Version { get; set; }

        public BaseFileHeader Produce()
        {
            if (!CanProduce) { throw new InvalidOperationException("Can't produce not all needed parameters are set."); }

            return new BaseFileHeader(this.Name, this.SerialNumber, this.Version);
        }

        /// <summary>
        /// Every one of the three values must be set; empty strings still pass.
        /// </summary>
        public bool CanProduce => (this.Name != null) && (this.SerialNumber != null) && (this.Version != null);
    }
    
    /// <summary>
    /// Interface to be implemented when header factory with a generic could be implemented
    /// </summary>
    /// <typeparam name="H"> Generic Type representing the Header</typeparam>
    public class GenericHeaderFactory<H> : IHeaderFactory<H> where H : GenericFileHeader
    {
        public BaseFileHeader BaseHeader { get; }
        private readonly ISet<string> requiredKeys;

        /// <summary>
        /// Production needs every required key among the fields; further fields may be present.
        /// </summary>
        public bool CanProduce => requiredKeys.IsSubsetOf(this.Fields.Keys);
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();

        /// <summary>
        /// When inherit must give a List of required keys and a base header
        /// </summary>
        /// <param name="requiredKeys"></param>
        /// <param name="baseHeader"></param>
        public GenericHeaderFactory(ISet<string> requiredKeys, BaseFileHeader baseHeader)
        {
            this.requiredKeys = requiredKeys;
            this.BaseHeader = baseHeader;
        }

        public void AddComponentVersion(Component component, IRwinVersion version)
        {
            // Throws on a component already added; this also changes the shared base header's
            // versions.
            BaseHeader.Versions.ComponentVersions.Add(component, version);
        }

        /// <summary>
        /// Given that all required parameters are set, this will produce a generic header corresponding to Sub class headers. 
        /// </summary>
        /// <returns>A Generic File Header</returns>
        public H Produce()
        {
            if (!CanProduce)
            {
                throw new InvalidOperationException("Can't produce not all needed parameters are set.");
            }
            // H must have a public constructor taking a base header and a field dictionary, or
            // this fails at run time.
            return (H)Activator.CreateInstance(typeof(H), new Object[] { BaseHeader, Fields});
        }
    }
}
