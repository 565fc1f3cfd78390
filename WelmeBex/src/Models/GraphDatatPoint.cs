/*
 * One chart point with a value and date, an optional label and highlight text. Label visibility
 * changes are reported through a callback, and the label is derived from the date.
 */
using System;

namespace WelmeBex.Models
{
    public class GraphDatatPoint
    {
        /// <summary>
        /// Called with the new visibility whenever IsShowPointName changes.
        /// </summary>
        public Action<bool> PointNameVisibleChanged;
        private bool isShowPointName = false;

        public GraphDatatPoint()
        {

        }

        public double Value { get; set; }

        public string PointName { get; set; }

        public bool IsHighLight { get; set; }

        public DateTime PointDate { get; set; }

        public string HightLightInfo { get; set; }

        public bool IsShowPointName
        {
            get
            {
                return isShowPointName;
            }
            set
            {
                // The callback fires before the field is updated, so during the callback
                // IsShowPointName still returns the old value.
                if (isShowPointName != value)
                {
                    if (PointNameVisibleChanged != null)
                    {
                        PointNameVisibleChanged(value);
                    }
                }
                isShowPointName = value;
            }
        }

        /// <summary>
        /// Sets the label from the point's month only when the label is shown, and stores the
        /// highlight text only when the point is highlighted; otherwise both stay unchanged.
        /// </summary>
        public void UpdatePointName(bool shortForm, string hightLighInfo)
        {
            if (IsShowPointName)
            {
                PointName = Utils.Utils.GetMonthName(PointDate, shortForm);
            }

            if (IsHighLight)
            {
                HightLightInfo = hightLighInfo;
            }
        }
    }
}
