/*
 * Edits the gas range and the data filter settings (the strategy choice, difference, distance and
 * speed limit) as working values. These are copied from the two models at construction and written
 * back only when the save command runs. While editing, the two Is...FilterStrategy properties act
 * as a radio-button pair over a single field. Saving persists the range first, then the filter
 * settings, and then raises ApplyEventHandler with true.
 */
using System;
using System.Windows.Input;

namespace IRwin.ViewModel
{
    class SelectFilterServiceViewModel : ViewModelBase
    {
        private readonly Models.GasRangeModel gasRangeModel;
        private readonly Models.FilterStrategyModel filterStrategyModel;
        private Models.FilterStrategy activatedFilterStrategy;

        private ICommand saveFilterCommand;

        public SelectFilterServiceViewModel(Models.GasRangeModel gasRangeModel,
                                            Models.FilterStrategyModel filterStrategyModel)
        {
            // Both models are required; every initial value below is read from them, and
            // SaveFilter writes back to them.
            this.gasRangeModel = Tools.ValidationUtil.RequireNonNull(gasRangeModel);
            this.filterStrategyModel = Tools.ValidationUtil.RequireNonNull(filterStrategyModel);

            // A copy of the stored range, read once at construction, so edits reach the model only
            // when saving writes this instance back.
            GasRange = new Models.GasRange(gasRangeModel.Range);
            IsDifferenceFilterStrategy = filterStrategyModel.FilterStrategyType == Models.FilterStrategy.Difference;
            IsDistanceFilterStrategy = filterStrategyModel.FilterStrategyType == Models.FilterStrategy.Distance;
            Distance = filterStrategyModel.DistanceFilterStrategy.Distance;
            Difference = filterStrategyModel.DifferenceFilterStrategy.Difference;
            MaxSpeed = filterStrategyModel.SpeedLimit;

            // The strategy taken at construction; selecting a radio button changes it. Both
            // Is...FilterStrategy getters derive from this field.
            activatedFilterStrategy = filterStrategyModel.FilterStrategyType;
        }

        /// <summary>
        /// Raised only after a successful save, and always with true.
        /// </summary>
        public event EventHandler<Model.BoolEventArgs> ApplyEventHandler;

        public Models.GasRange GasRange { get; }
        public bool IsDifferenceFilterStrategy
        {
            get { return activatedFilterStrategy == Models.FilterStrategy.Difference; }
            set
            {
                // Only true selects; raising then lets the paired radio buttons both refresh when
                // one of them is selected.
                if (value)
                {
                    activatedFilterStrategy = Models.FilterStrategy.Difference;
                    RaiseFilterPropertiesChanged();
                }
            }
        }

        public bool IsDistanceFilterStrategy
        {
            get { return activatedFilterStrategy == Models.FilterStrategy.Distance; }
            set
            {
                // Setting false is ignored, just as in IsDifferenceFilterStrategy; only selecting
                // the other option clears this one.
                if (value)
                {
                    activatedFilterStrategy = Models.FilterStrategy.Distance;
                    RaiseFilterPropertiesChanged();
                }
            }
        }
        /// <summary>
        /// Plain values with no change notification; SaveFilter turns them into new strategy
        /// objects.
        /// </summary>
        public int Difference { get; set; }
        public double MaxSpeed { get; set; }
        public int Distance { get; set; }

        public ICommand SaveFilterCommand
        {
            get
            {
                if (saveFilterCommand == null)
                {
                    // Save is only offered while CanSaveFilter holds: a valid gas range and a
                    // distance, difference and speed limit that are all zero or greater.
                    saveFilterCommand = new ExtendedCommand<object>(SaveFilter, CanSaveFilter);
                }
                return saveFilterCommand;
            }
        }

        private bool CanSaveFilter()
        {
            return GasRange.IsValid() &&
                    Distance >= 0 &&
                    Difference >= 0 &&
                    MaxSpeed >= 0;
        }

        private void SaveFilter()
        {
            // The edited GasRange instance itself is handed to the model, so later edits to it
            // also change the model's range until the next save.
            gasRangeModel.Range = GasRange;
            gasRangeModel.SaveRange();

            filterStrategyModel.DifferenceFilterStrategy = new Models.DifferenceFilterStrategy(Difference);
            filterStrategyModel.DistanceFilterStrategy = new Models.DistanceFilterStrategy(Distance);
            // The strategy type is stored after both strategy objects have been replaced, so the
            // chosen type and its parameters are set together before SaveFilter persists them.
            filterStrategyModel.FilterStrategyType = activatedFilterStrategy;
            filterStrategyModel.SpeedLimit = MaxSpeed;
            filterStrategyModel.SaveFilter();
            OnApplyChanged(Model.BoolEventArgs.From(true));
        }

        protected virtual void OnApplyChanged(Model.BoolEventArgs e)
        {
            ApplyEventHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Both properties are raised because they read the same field, so a change to one always
        /// flips the other.
        /// </summary>
        private void RaiseFilterPropertiesChanged()
        {
            RaisePropertyChanged(nameof(IsDistanceFilterStrategy));
            RaisePropertyChanged(nameof(IsDifferenceFilterStrategy));
        }
    }
}
