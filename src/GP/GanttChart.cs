using System;
using System.Windows;
using System.Windows.Controls;

namespace AppV_Manage.GP
{
    /// <summary>
    /// Timeline of GanttTaskItem bars, one row per item. A GanttTaskItem is a Panel with nothing
    /// in it, so it is shown through the item template that debugapp_results.xaml gives the chart
    /// (a rounded bar in its colour, placed by its margins, with its name and tooltip) rather
    /// than as its own container.
    /// </summary>
    public class GanttChart : ItemsControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return false;
        }

        /// <summary>
        /// Gives every item the same time range, from the earliest start to the latest end (a
        /// task still running ends now), sets each bar's margins for the chart's width, then
        /// redraws. A range of zero length is widened to one second so the scale stays finite.
        /// </summary>
        public void ItemsRefresh()
        {
            DateTime minDate = DateTime.MaxValue;
            DateTime maxDate = DateTime.MinValue;
            foreach (GanttTaskItem item in Items)
            {
                DateTime end = (item.End < DateTime.MaxValue) ? item.End : DateTime.Now;
                if (item.Start < minDate) minDate = item.Start;
                if (end > maxDate) maxDate = end;
            }
            if (Items.Count > 0 && maxDate <= minDate) maxDate = minDate.AddSeconds(1);
            foreach (GanttTaskItem item in Items)
            {
                item.MinDates = minDate;
                item.MaxDates = maxDate;
                item.SetMargins(ActualWidth);
            }
            Items.Refresh();
        }
    }
}
