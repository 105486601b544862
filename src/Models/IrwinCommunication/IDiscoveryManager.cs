/*
 * Discovers instances asynchronously and returns them as IIrwinInstance objects.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IRwin.Models.IrwinCommunication
{
    public interface IDiscoveryManager
    {
        Task<IEnumerable<IIrwinInstance>> DiscoverInstancesAsync();
    }
}
