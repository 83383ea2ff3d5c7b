/*
 * Draws one Gantt bar for a process or virtual environment as a WPF Panel, placed by its Start and
 * End against a shared MinDates to MaxDates range. The constructor stores times and ids, sets the
 * type (which picks the bar color) and records an optional package/version pair. It then builds
 * the tooltip and display name from those values. Layout code calls SetMargins with the available
 * width; it turns the time range into left and right margins plus a width, and rebuilds the
 * tooltip. Values live in dependency properties, so changes trigger redraw, re-measure or parent
 * re-arrange.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
namespace AppV_Manage.GP
{
    /// <summary>
    /// Custom Panel control for displaying a horizontal Gantt task (rounded bar), 
    /// with horzizontal positioning and width proportional to its Start and End time. 
    /// </summary>
    public class GanttTaskItem : Panel
    {
        /// <summary>
        /// Name shown in the tooltip after a "Group Name=" or "Package Name=" label and left out
        /// when null; VeNameIsGroup chooses the label.
        /// </summary>
        public string VeName;
        public bool VeNameIsGroup;

        /// <summary>
        /// Backing field for GanttTaskType. Unlike the other values it is a plain field, so
        /// changing it raises no property notification of its own.
        /// </summary>
        private GanttTaskTypes gtt;

        /// <summary>
        /// Process or environment name placed at the front of both DisplayName and the tooltip
        /// text.
        /// </summary>
        public string ProcessNameEquiv;

        #region DependencyProperties

        /// <summary>
        /// Start Property
        /// </summary>
        public static readonly DependencyProperty StartProperty = DependencyProperty.RegisterAttached("Start", 
            typeof(DateTime),typeof(GanttTaskItem),new FrameworkPropertyMetadata(DateTime.MinValue, 
                FrameworkPropertyMetadataOptions.AffectsParentArrange));
        /// <summary>
        /// Start defaults to DateTime.MinValue. Registration with AffectsParentArrange means
        /// setting it on a child invalidates the parent's arrange pass, so the bar can be placed
        /// again.
        /// </summary>
        public static DateTime GetStart(DependencyObject obj)
        {
            return (DateTime)obj.GetValue(StartProperty);
        }
        public static void SetStart(DependencyObject obj, DateTime value)
        {
            obj.SetValue(StartProperty, value);
        }

        /// <summary>
        /// End Property
        /// </summary>
        public static readonly DependencyProperty EndProperty = DependencyProperty.RegisterAttached("End",
        typeof(DateTime), typeof(GanttTaskItem), new FrameworkPropertyMetadata(DateTime.MaxValue,
        FrameworkPropertyMetadataOptions.AffectsParentArrange)); public static DateTime GetEnd(DependencyObject obj)
        {
            // End defaults to DateTime.MaxValue, which SetMargins treats as "not ended" and
            // replaces with the current time.
            return (DateTime)obj.GetValue(EndProperty);
        }
        public static void SetEnd(DependencyObject obj, DateTime value)
        {
            obj.SetValue(EndProperty, value);
        }

        /// <summary>
        /// Bg Color
        /// </summary>
        public static readonly DependencyProperty BgColorProperty = DependencyProperty.RegisterAttached("BgColor", 
            typeof(Color), typeof(GanttTaskItem), new FrameworkPropertyMetadata(Color.FromRgb(128,255,255), 
            FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// BgColor defaults to RGB(128,255,255) until GanttTaskType assigns a type color.
        /// AffectsRender means a change causes a redraw only, not a new layout.
        /// </summary>
        public static void SetBgColor(DependencyObject obj, Color value)
        {
            obj.SetValue(BgColorProperty, value);
        }
        public static Color GetBgColor(DependencyObject obj)
        {
            return (Color)obj.GetValue(BgColorProperty);
        }

        /// <summary>
        /// TooltipDisplay
        /// </summary>
        public static readonly DependencyProperty TooltipDisplayProperty = DependencyProperty.RegisterAttached("TooltipDisplay",
            typeof(string), typeof(GanttTaskItem), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Defaults to an empty string. GenTooltipDisplay overwrites this value each time it runs.
        /// </summary>
        public static void SetTooltipDisplay(DependencyObject obj, string value)
        {
            obj.SetValue(TooltipDisplayProperty, value);
        }
        public static string GetTooltipDisplay(DependencyObject obj)
        {
            return (string)obj.GetValue(TooltipDisplayProperty);
        }

        /// <summary>
        /// HasVeId 
        /// </summary>
        public static readonly DependencyProperty HasVeIdProperty = DependencyProperty.RegisterAttached("HasVeId",
            typeof(bool), typeof(GanttTaskItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// The constructor derives this from VeId (true only when VeId &gt; 0). Setting either one
        /// directly leaves the other unchanged.
        /// </summary>
        public static void SetHasVeId(DependencyObject obj, bool value)
        {
            obj.SetValue(HasVeIdProperty, value);
        }

        /// <summary>
        /// VeId 
        /// </summary>
        public static readonly DependencyProperty VeIdProperty = DependencyProperty.RegisterAttached("VeId",
            typeof(int), typeof(GanttTaskItem), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Defaults to 0, which the constructor and tooltip code treat as "no id", since only
        /// positive values count.
        /// </summary>
        public static void SetVeId(DependencyObject obj, int value)
        {
            obj.SetValue(VeIdProperty, value);
        }
        /// <summary>
        /// HasProcId 
        /// </summary>
        public static readonly DependencyProperty HasProcIdProperty = DependencyProperty.RegisterAttached("HasProcId",
            typeof(bool), typeof(GanttTaskItem), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        public static void SetHasProcId(DependencyObject obj, bool value)
        {
            obj.SetValue(HasProcIdProperty, value);
        }

        /// <summary>
        /// ProcId 
        /// </summary>
        public static readonly DependencyProperty ProcIdProperty = DependencyProperty.RegisterAttached("ProcId",
            typeof(int), typeof(GanttTaskItem), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Like VeId, only a positive ProcId counts as present in HasProcId, DisplayName formatting
        /// aside.
        /// </summary>
        public static void SetProcId(DependencyObject obj, int value)
        {
            obj.SetValue(ProcIdProperty, value);
        }

        /// <summary>
        /// DisplayName
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.RegisterAttached("DisplayName",
            typeof(string), typeof(GanttTaskItem), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Defaults to an empty string and stays empty for GanttTaskTypes.None, because
        /// UpdateDisplayName skips that type.
        /// </summary>
        public static string GetDisplayName(DependencyObject obj)
        {
            return (string)obj.GetValue(DisplayNameProperty);
        }
        public static void SetDisplayName(DependencyObject obj, string value)
        {
            obj.SetValue(DisplayNameProperty, value);
        }

        /// <summary>
        /// MaxDates Property
        /// </summary>
        public DateTime MaxDates // dp
        {

            get { return (DateTime)GetValue(MaxDatesProperty); }
            set { SetValue(MaxDatesProperty, value); }
        }

        /// <summary>
        /// Upper end of the time range shared by the bars; SetMargins measures the right margin
        /// back from it. AffectsMeasure re-measures the item when the range changes. With the
        /// defaults MinValue and MaxValue, the span is the widest DateTime allows.
        /// </summary>
        public static readonly DependencyProperty MaxDatesProperty =
            DependencyProperty.Register("MaxDates", typeof(DateTime), typeof(GanttTaskItem),
                new FrameworkPropertyMetadata(DateTime.MaxValue, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// MinDates Property
        /// </summary>
        public DateTime MinDates // dp
        {

            get { return (DateTime)GetValue(MinDatesProperty); }
            set { SetValue(MinDatesProperty, value); }
        }

        /// <summary>
        /// Lower end of the shared range. A bar whose Start equals MinDates gets a left margin of
        /// zero.
        /// </summary>
        public static readonly DependencyProperty MinDatesProperty =
            DependencyProperty.Register("MinDates", typeof(DateTime), typeof(GanttTaskItem),
                new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// MaxIndexs Property
        /// </summary>
        public int MaxIndexs // dp
        {
            get { return (int)GetValue(MaxIndexsProperty); }
            set { SetValue(MaxIndexsProperty, value); }
        }

        /// <summary>
        /// Defaults to Int32.MaxValue and, like the date range, re-measures the item when changed.
        /// </summary>
        public static readonly DependencyProperty MaxIndexsProperty =
            DependencyProperty.Register("MaxIndexs", typeof(int), typeof(GanttTaskItem),
                new FrameworkPropertyMetadata(Int32.MaxValue, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Item Start DateTime
        /// </summary>
        public DateTime Start
        {
            // Instance wrapper over the attached StartProperty, so it reads and writes the same
            // value as GetStart and SetStart on this item.
            get { return (DateTime)GetValue(StartProperty); }
            set { SetValue(StartProperty, value); }
        }
        public string StartFull
        {
            get 
            {
                // Formats Start as hours:minutes:seconds.milliseconds, followed by ">>" and the
                // raw tick count, with no zero padding. For example, 09:05:03.007 becomes
                // "9:5:3.7>>" followed by the ticks.
                DateTime tStart = (DateTime)GetValue(StartProperty);
                return tStart.Hour.ToString() + ":" + tStart.Minute.ToString() + ":" + tStart.Second.ToString() + "." + tStart.Millisecond.ToString() + ">>" + tStart.Ticks.ToString(); 
           }
        }

        /// <summary>
        /// Item End DateTime
        /// </summary>
        public DateTime End
        {
            get { return (DateTime)GetValue(EndProperty); }
            set { SetValue(EndProperty, value); }
        }

        /// <summary>
        /// Item TooltipDisplay string
        /// </summary>
        public string TooltipDisplay
        {
            get { return (string)GetValue(TooltipDisplayProperty); }
            set { SetValue(TooltipDisplayProperty, value); }
        }

        /// <summary>
        /// HasVeId Property
        /// </summary>
        public bool HasVeId
        {
            get { return (bool)GetValue(HasVeIdProperty); }
            set { SetValue(HasVeIdProperty, value); }
        }

        /// <summary>
        /// VeId Property
        /// </summary>
        public int VeId
        {
            get { return (int)GetValue(VeIdProperty); }
            set { SetValue(VeIdProperty, value); }
        }

        /// <summary>
        /// HasProcId Property
        /// </summary>
        public bool HasProcId
        {
            get { return (bool)GetValue(HasProcIdProperty); }
            set { SetValue(HasProcIdProperty, value); }
        }

        /// <summary>
        /// ProcId Property
        /// </summary>
        public int ProcId
        {
            get { return (int)GetValue(ProcIdProperty); }
            set { SetValue(ProcIdProperty, value); }
        }

        /// <summary>
        /// PkgVerIds - PackageId and VersionIds - For Tooltip Display
        /// </summary>
        private Dictionary<string, string> PkgVerIds = new Dictionary<string, string>();

        /// <summary>
        /// Add PkgVerIds comprised of PackageIds and VersionIds 
        /// </summary>
        public void AddPkgVerId(string packageId, string versionId)
        {
            // Indexer assignment adds or overwrites, so each package keeps only the last version
            // given. A null packageId would throw ArgumentNullException; the constructor avoids
            // that by skipping null ids. A null versionId is stored and acts as a wildcard in
            // IsPkgVerIdPresent.
            PkgVerIds[packageId] = versionId;
        }

        /// <summary>
        /// Return true of packageId and versionId are present in the
        /// PkgVerIds list 
        /// </summary>
        public bool IsPkgVerIdPresent(string packageId, string versionId)
        {
            // With both ids given, a stored version equal to versionId matches, and so does a
            // stored null. A missing package throws KeyNotFoundException, which is swallowed and
            // yields false. With only packageId, it matches only if a non-null version is stored.
            // A null packageId always gives false. Example: after AddPkgVerId("A", null), the pair
            // ("A","v1") returns true but ("A", null) returns false.
            bool isPresent = false;
            if (packageId != null && versionId != null)
            {
                if(PkgVerIds.Count > 0)
                {
                    try
                    {
                        string tempPackageId = PkgVerIds[packageId];
                        if (tempPackageId != null && tempPackageId.Equals(versionId))
                        {
                            return true;
                        }
                        else if (tempPackageId == null)
                        {
                            return true;
                        }
                    }
                    catch {
                        // ignore exception
                    }
                }
            }
            else if (packageId != null && PkgVerIds.Count > 0)
            {
                try
                {
                    if (PkgVerIds[packageId] != null)
                    {
                        return true;
                    }
                }
                catch
                {
                    // ignore exception
                }
            }
            return isPresent;
        }

        //gtt
        public GanttTaskTypes GanttTaskType
        {
            get { return gtt; }
            set
            {
                // Stores the type and picks the bar color from it: RGB(180,0,0) for a virtual
                // environment, RGB(0,0,128) for a virtual process, RGB(0,128,0) for a regular
                // process, and black for anything else, including None. DisplayName and the
                // tooltip are not rebuilt here.
                gtt = value;
                switch (value)
                {
                    case GanttTaskTypes.VirtualEnvironment:
                        BgColor = Color.FromRgb(180, 0, 0);
                        break;
                    case GanttTaskTypes.VirtualProcess:
                        BgColor = Color.FromRgb(0, 0, 128);
                        break;
                    case GanttTaskTypes.RegularProcess:
                        BgColor = Color.FromRgb(0, 128, 0);
                        break;
                    default:
                        BgColor = Color.FromRgb(0, 0, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Item BgColor
        /// </summary>
        public Color BgColor
        {
            get { return (Color)GetValue(BgColorProperty); }

            set { SetValue(BgColorProperty, value); }
        }

        /// <summary>
        /// DisplayName Property
        /// </summary>
        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        /// <summary>
        /// Margins Property
        /// </summary>
        public Thickness Margins // dp
        {

            // A separate Thickness property named Margins, not FrameworkElement.Margin. SetMargins
            // writes the computed left and right values here, with 1 at top and bottom.
            get { return (Thickness)GetValue(MarginsProperty); }
            set { SetValue(MarginsProperty, value); }
        }

        public static readonly DependencyProperty MarginsProperty =
            DependencyProperty.Register("Margins", typeof(Thickness), typeof(GanttTaskItem),
                new FrameworkPropertyMetadata(new Thickness(), FrameworkPropertyMetadataOptions.AffectsMeasure));
        #endregion
        /// <summary>
        /// Example: a VirtualProcess named "app" with VeId 3 and ProcId 42 gives "app [3:42]". A
        /// RegularProcess with the same values gives "app [:42]". None leaves DisplayName
        /// unchanged.
        /// </summary>
        public void UpdateDisplayName()
        {
            switch (GanttTaskType)
            {
                case GanttTaskTypes.None:
                    break;
                case GanttTaskTypes.VirtualEnvironment:
                    DisplayName = "VirtualEnvinronment [" + VeId.ToString() + "]";
                    break;
               case GanttTaskTypes.VirtualProcess:
                    DisplayName = ProcessNameEquiv + " [" + VeId.ToString() + ":" + ProcId.ToString() + "]";
                    break;
               case GanttTaskTypes.RegularProcess:
                    DisplayName = ProcessNameEquiv + " [:" + ProcId.ToString() + "]";
                    break;
                default:
                    break;
            }
        }
        private void GenTooltipDisplay()
        {
            switch (GanttTaskType)
            {
                case GanttTaskTypes.None:
                    break;
                case GanttTaskTypes.VirtualEnvironment:
                    // Cleared first because each += below writes the dependency property again, so
                    // the text is built up in steps from an empty value.
                    TooltipDisplay = "";
                    TooltipDisplay += ProcessNameEquiv + " [" + VeId.ToString() + "]\n";
                    if (VeName != null)
                    {
                        if (VeNameIsGroup)
                        {
                            TooltipDisplay += "Group Name=";
                        }
                        else
                        {
                            TooltipDisplay += "Package Name=";
                        }
                        TooltipDisplay += VeName + "\n";
                    }

                    if(PkgVerIds.Count > 0)
                    {
                        TooltipDisplay += "Identifying GUIDs:\n";
                        // Lists each stored package/version pair on its own indented line.
                        // ElementAt walks the dictionary from the start on every pass, in its
                        // enumeration order.
                        for (int i = 0; i < PkgVerIds.Count; i++)
                        {
                            TooltipDisplay += "     {" + PkgVerIds.ElementAt(i).Key + "}/{" + PkgVerIds.ElementAt(i).Value + "}\n";
                        }
                    }
                    break;
                case GanttTaskTypes.VirtualProcess:
                case GanttTaskTypes.RegularProcess:
                    TooltipDisplay = ProcessNameEquiv + " [";
                    if (VeId > 0)
                    {
                        TooltipDisplay += "GroupId=" + VeId.ToString();
                    }
                    // The colon appears when either id is positive. VeId 3 with ProcId 42 gives
                    // "[GroupId=3:ProcId=42]", VeId 0 with ProcId 42 gives "[:ProcId=42]", and
                    // both at zero give "[]".
                    if (VeId > 0 || ProcId > 0)
                    {
                        TooltipDisplay += ":";
                    }
                    if (ProcId > 0)
                    {
                        TooltipDisplay += "ProcId=" + ProcId.ToString();
                    }
                    TooltipDisplay += "]";
                    if (VeName != null)
                    {
                        if (VeNameIsGroup)
                        {
                            TooltipDisplay += "\nGroup Name=";
                        }
                        else
                        {
                            TooltipDisplay += "\nPackage Name=";
                        }
                        TooltipDisplay += VeName;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Constructor
        /// NOTE: The packageId/versionId are the Virtualized Package's if the group is an AppV type 
        /// </summary>
        public GanttTaskItem(GanttTaskTypes gttype, DateTime sdate, 
            DateTime edate, string name, int veid,
            int procid, string packageId = null, string versionId = null, string vename = null,
            bool venameisgroup = false)
        {
            Start = sdate;
            End = edate;
            ProcessNameEquiv = name;
            VeId = veid;
            // Only positive ids count as present, so a veid or procid of 0 or less leaves the
            // matching Has flag false.
            if (VeId > 0)
            {
                HasVeId = true;
            }
            else
            {
                HasVeId = false;
            }
            ProcId = procid;
            if (ProcId > 0)
            {
                HasProcId = true;
            }
            else
            {
                HasProcId = false;
            }
            VeName = vename;
            VeNameIsGroup = venameisgroup;
            // The type is set after the ids, so its color is chosen before the text is built.
            // GenTooltipDisplay and UpdateDisplayName read the type, ids, names and package list,
            // so they must run last.
            GanttTaskType = gttype;
            // A null packageId is skipped, leaving the package list empty. Any versionId given
            // with it is dropped.
            if (packageId != null)
            {
                AddPkgVerId(packageId, versionId);
            }
            GenTooltipDisplay();
            UpdateDisplayName();
        }

        public void SetMargins(double actualwidth)
        {
            // calculate scale factor (to fit all the task's durations (or parts thereof)
            // between the maximum date and the minimum date in the entire array)
            double totalspan = (MaxDates - MinDates).Ticks;            
            // 20 pixels of the given width are held back; the remainder is what the whole MinDates
            // to MaxDates range maps onto.
            double usablewidth = actualwidth - 20;
            // Pixels per tick. If MaxDates equals MinDates, totalspan is 0 and the double division
            // gives a non-finite scale instead of throwing.
            double hscale = usablewidth / totalspan;
            DateTime now;
            // An End at MaxValue means the bar has no end yet, so it is drawn up to the current
            // time.
            if (End < DateTime.MaxValue)
            {
                now = End;
            }
            else
            {
                now = DateTime.Now;
            }
            // Example: a span of 1000 ticks and actualwidth 520 give hscale 0.5. Start at 200
            // ticks past MinDates gives l = 100, and an end 400 ticks before MaxDates gives r =
            // 200.
            double l = hscale * (Start - MinDates).Ticks;
            double r = hscale * (MaxDates - now).Ticks;
            // Minimum width = 100;
            int minwidth = 100;
            // The room for both margins is actualwidth minus 20 minus minwidth: 400 in the
            // example. l = 350 with r = 100 sums to 450, so r is cut to 520 - 20 - 350 - 100 = 50.
            // If l alone exceeds that room, r comes out negative.
            if (r + l > actualwidth-20 - minwidth)
            {// Must be at least 100 wide
                r = actualwidth - 20 - l - minwidth;                               
            }
            Margins = new Thickness(l, 1, r, 1);
            // Width is what remains after both margins, so it includes the 20 held back. The
            // unclamped example gives 520 - 200 - 100 = 220, and the clamped one gives minwidth
            // plus 20, that is 120.
            double w = actualwidth - r - l;
            SetValue(Panel.WidthProperty, w);
            // The tooltip is rebuilt each time SetMargins runs, so changes to VeName or the
            // package pairs made after construction appear then.
            GenTooltipDisplay();

        }
    }
}
