/*
 * Keeps a progress value clamped between a minimum and a maximum and notifies subscribers through
 * events. Setting either bound moves the other bound and the value along with it, so minimum <=
 * value <= maximum always holds. Each actual change raises OnProgress with a snapshot of all three
 * numbers. Status raises OnStatusChanged only when the new text differs from the old.
 */
namespace CodeSmith.Engine {

	public class Progress {
		#region OnProgress
		public event ProgressEventHandler OnProgress;
		#endregion

		#region OnStatusChanged
		public event StatusChangedEventHandler OnStatusChanged;
		#endregion

		#region Constructors

		public Progress() {}
		#endregion

		private string _status = string.Empty;

		public string Status {
			get { return _status; }
			set {
				if (_status == value)
					return;
				_status = value;

				RaiseOnStatusChangedEvent();
			}
		}

		private int _minimumValue = 0;

		/// <summary>
		/// Gets or sets the minimum progress value.
		/// </summary>
		public int MinimumValue {
			get { return _minimumValue; }
			set {
				if (_minimumValue == value)
					return;
				if (value < 0)
					throw new System.ArgumentException("Minimum value must be zero or greater.");
				// Raising the minimum above the maximum pushes the maximum up. With a range of
				// 0..100, setting MinimumValue to 150 gives 150..150 and a value of 150.
				if (_maximumValue < value)
					_maximumValue = value;
				_minimumValue = value;
				if (_value < _minimumValue)
					_value = _minimumValue;

				RaiseOnProgressEvent();
			}
		}

		private int _maximumValue = 100;

		/// <summary>
		/// Gets or sets the maximum progress value.
		/// </summary>
		public int MaximumValue {
			get { return _maximumValue; }
			set {
				if (value == _maximumValue)
					return;
				if (value < 0)
					throw new System.ArgumentException("Maximum value must be zero or greater.");
				// Lowering the maximum below the minimum pulls the minimum down too, and then the
				// value is clamped.
				if (_minimumValue > value)
					_minimumValue = value;
				_maximumValue = value;
				if (_value > _maximumValue)
					_value = _maximumValue;

				RaiseOnProgressEvent();
			}
		}

		private int _value;

		/// <summary>
		/// Gets or sets the progress value.
		/// </summary>
		public int Value {
			get { return _value; }
			set {
				if (_value == value)
					return;
				// Out-of-range assignments are clamped, not rejected. With a range of 0..100,
				// setting Value to 120 stores 100.
				if (value < _minimumValue)
					value = _minimumValue;
				if (value > _maximumValue)
					value = _maximumValue;
				_value = value;

				RaiseOnProgressEvent();
			}
		}

		private int _step = 10;

		/// <summary>
		/// Gets the step.
		/// </summary>
		public int Step {
			get { return _step; }
			set { _step = value; }
		}

		public void PerformStep() {
			Increment(_step);
		}

		public void Increment(int value) {
			// Unlike the Value setter, this raises OnProgress even when clamping leaves the value
			// unchanged, for example when stepping past the maximum.
			_value += value;
			if (_value < _minimumValue)
				_value = _minimumValue;
			if (_value > _maximumValue)
				_value = _maximumValue;

			RaiseOnProgressEvent();
		}

		#region RaiseOnProgressEvent
		private void RaiseOnProgressEvent() {
			if (OnProgress != null) {
				OnProgress(this, new ProgressEventArgs(MinimumValue, MaximumValue, Value));
			}
		}
		#endregion

		private void RaiseOnStatusChangedEvent() {
			if (OnStatusChanged != null) {
				OnStatusChanged(this, new StatusChangedEventArgs(Status));
			}
		}
	}
}
