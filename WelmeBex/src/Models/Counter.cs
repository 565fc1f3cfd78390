/*
 * Three ushort counts and a ColorBlade for each level, each setter raising PropertyChanged with
 * its property name only when the stored value actually changes, so bindings can follow updates.
 * Update copies all six values from another Counter through those same setters.
 */
using System.ComponentModel;

namespace WelmeBex.Models
{
    public class Counter : INotifyPropertyChanged
    {
        /// <summary>
        /// Counts for the high, low and middle levels; ushort limits each to 0 through 65535.
        /// </summary>
        private ushort _high;
        private ushort _low;
        private ushort _middle;

        /// <summary>
        /// Colour paired with each count level.
        /// </summary>
        private ColorBlade _colorLow;
        private ColorBlade _colorMiddle;
        private ColorBlade _colorHigh;


        /// <summary>
        /// Triggered when a propert is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public ushort High
        {
            get
            {
                return this._high;
            }

            set
            {
                // The equality check suppresses notifications when the same value is set again, so
                // setting High from 5 to 5 raises nothing.
                if (this._high != value)
                {
                    this._high = value;
                    this.PushPropertyChanged("High");
                }
            }
        }

        public ushort Low
        {
            get
            {
                return this._low;
            }

            set
            {
                if (this._low != value)
                {
                    this._low = value;
                    this.PushPropertyChanged("Low");
                }
            }
        }

        public ushort Middle
        {
            get
            {
                return this._middle;
            }

            set
            {
                if (this._middle != value)
                {
                    this._middle = value;
                    this.PushPropertyChanged("Middle");
                }
            }
        }

        public ColorBlade ColorLow
        {
            get { return this._colorLow; }
            set
            {
                if (this._colorLow != value)
                {
                    this._colorLow = value;
                    this.PushPropertyChanged("ColorLow");
                }

            }
        }

        public ColorBlade ColorMiddle
        {
            get { return this._colorMiddle; }
            set
            {
                if (this._colorMiddle != value)
                {
                    this._colorMiddle = value;
                    this.PushPropertyChanged("ColorMiddle");
                }
            }
        }

        public ColorBlade ColorHigh
        {
            get { return this._colorHigh; }
            set
            {
                if (this._colorHigh != value)
                {
                    this._colorHigh = value;
                    this.PushPropertyChanged("ColorHigh");
                }
            }
        }

        /// <summary>
        /// Assigns through the property setters, so only the values that differ raise
        /// PropertyChanged, in the order High, Middle, Low, then the colours; a null counter
        /// throws.
        /// </summary>
        public void Update(Counter counter)
        {
            this.High = counter.High;
            this.Middle = counter.Middle;
            this.Low = counter.Low;

            this.ColorLow = counter.ColorLow;
            this.ColorMiddle = counter.ColorMiddle;
            this.ColorHigh = counter.ColorHigh;
        }

        /// <summary>
        /// Fire the property changed event
        /// </summary>
        /// <param name="propertyName"></param>
        public virtual void PushPropertyChanged(string propertyName)
        {
            // Copies the delegate to a local so a handler removed between the null check and the
            // call cannot cause a null invocation.
            var eh = this.PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
