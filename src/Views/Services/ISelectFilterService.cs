/*
 * Adds a filter selection call taking gas range and filter strategy models and returning a bool.
 */
using IRwin.Models;

namespace IRwin.Views.Services
{
    public interface ISelectFilterService : IErrorDialogService
    {
        bool SelectFilter(GasRangeModel gasRangeModel, FilterStrategyModel filterStrategyModel);
    }
}
