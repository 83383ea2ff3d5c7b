/*
 * Data classes for a tree of extra COM details. A source holds categories for implemented
 * categories and AppIDs, each category holds items, and each item holds detail strings. The
 * collections are ObservableCollections, so bound views see items as they are added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AppV_Manage
{
    public class Anal_DisplayComExDetailItem : ItemLV
    {
        public String Counter { get; set; }
        public String ToolTip { get; set; }

        public List<String> ItemDetails { get; set; }

        public int _Counter { get; set; }
        /// <summary>
        /// _ItemDetails is a separate collection from ItemDetails, and nothing here copies one into
        /// the other.
        /// </summary>
        public ObservableCollection<string> _ItemDetails = new ObservableCollection<string>();
    }

    public class Anal_DisplayComExDetailCategory
    {
        public String _Title;

        /// <summary>
        /// Title and CatDetails are read-only and return the public underscore fields, which are
        /// where values are actually set.
        /// </summary>
        public string Title
        {
            get { return _Title; }
        }

        public ObservableCollection<Anal_DisplayComExDetailItem> CatDetails
        {
            get { return _CatDetails; }
        }
        public ObservableCollection<Anal_DisplayComExDetailItem> _CatDetails = new ObservableCollection<Anal_DisplayComExDetailItem>();
    }

    public class Anal_DisplayComExDetailSource
    {
        public string roottitle
        {
            get { return _roottitle; }
        }
        public ObservableCollection<Anal_DisplayComExDetailCategory> ImplCategories
        {
            get { return _ImplCategories; }
        }
        public ObservableCollection<Anal_DisplayComExDetailCategory> AppIDs
        {
            get { return _AppIDs; }
        }

        public string _roottitle = "Extra Details";
        public ObservableCollection<Anal_DisplayComExDetailCategory> _ImplCategories = new ObservableCollection<Anal_DisplayComExDetailCategory>();
        public ObservableCollection<Anal_DisplayComExDetailCategory> _AppIDs = new ObservableCollection<Anal_DisplayComExDetailCategory>();
    }
}
