namespace CodeSmith.Engine
{
    /// <summary>
    /// Keeps 0 &lt;= MinimumValue &lt;= Value &lt;= MaximumValue at all times. Changing a bound
    /// moves the other bound and Value as needed instead of failing. Handlers run synchronously
    /// inside the setter or method that caused the change.
    /// </summary>
    public class Progress
    {
        public event ProgressEventHandler OnProgress;
        private void RaiseProgress()
        {
            if (OnProgress != null)
                OnProgress(this, new ProgressEventArgs(MinimumValue, MaximumValue, Value));
        }

        public event StatusChangedEventHandler OnStatusChanged;
        private void RaiseStatusChanged()
        {
            if (OnStatusChanged != null)
                OnStatusChanged(this, new StatusChangedEventArgs(Status));
        }

        #region Public Properties

        private string status = string.Empty;
        public string Status
        {
            get { return status; }
            set
            {
                // Setting the same text raises nothing. Null is accepted and raised as a status.
                if (status == value) return;
                status = value;
                RaiseStatusChanged();
            }
        }

        private int minimumValue = 0;
        public int MinimumValue
        {
            get { return minimumValue; }
            set
            {
                // An unchanged value returns before validation, so nothing is raised.
                if (minimumValue == value) return;

                // Not allowed to have a negative minimum.
                if (value < 0)
                    throw new System.ArgumentException("Minimum value must be zero or greater.");

                // Update minimum, but be sure it does not break the Max or Value

                if (maximumValue < value)
                    maximumValue = value;

                // Raising the minimum past the maximum drags both the maximum and Value along. For
                // example, from 0..100 with Value 50, setting MinimumValue to 150 gives 150..150
                // with Value 150, reported in a single OnProgress.
                minimumValue = value;

                if (val < minimumValue)
                    val = minimumValue;

                RaiseProgress();
            }
        }

        private int maximumValue = 100;
        public int MaximumValue
        {
            get { return maximumValue; }
            set
            {
                if (value == maximumValue) return;

                // Not allowed to have a negative maximum
                if (value < 0)
                    throw new System.ArgumentException("Maximum value must be zero or greater.");

                // Update maximum, but be sure it does not break the min or value
                if (minimumValue > value)
                    minimumValue = value;

                // Lowering the maximum below the minimum pulls the minimum down too. For example,
                // from 30..100 with Value 40, setting MaximumValue to 20 gives 20..20 with Value
                // 20. Negative input throws before any field changes.
                maximumValue = value;
                if (val > maximumValue)
                    val = maximumValue;

                RaiseProgress();
            }
        }
        
        private int val = 0;
        public int Value
        {
            get { return val; }
            set
            {
                if (val == value) return;

                // Out-of-range values are clamped silently rather than rejected; in 0..100,
                // setting 150 stores 100.
                if (value < minimumValue)
                    value = minimumValue;

                if (value > maximumValue)
                    value = maximumValue;

                val = value;
                RaiseProgress();
            }
        }

        /// <summary>
        /// Not checked, so a negative step makes PerformStep move backwards.
        /// </summary>
        private int step = 10;
        public int Step
        {
            get { return step; }
            set { step = value; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Advances the current position of a progress bar by the amount specified by the <see cref="Step"/> property.
        /// </summary>
        public void PerformStep()
        {
            // With the defaults, ten calls move from 0 to 100, and further calls stay at 100.
            Increment(step);
        }

        /// <summary>
        /// Advances the current position of a progress bar by the specified value.
        /// </summary>
        /// <param name="value">The amount by which to increment the progress bar's current position.</param>
        public void Increment(int value)
        {
            // Increment the value 
            val += value;

            // Make sure it is withing the bounds
            if (val < minimumValue)
                val = minimumValue;
            if (val > maximumValue)
                val = maximumValue;

            // Raised on every call, even when clamping left Value unchanged, unlike the Value
            // setter.
            RaiseProgress();
        }

        #endregion
    }
}
