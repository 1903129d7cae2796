/*
 * Builds one category of GAG map images from a folder. The constructor lists the folder's .jpg
 * files, skipping any whose name contains an underscore, and wraps each one as a
 * MapGagItemDataModel that points back to this category. The one-argument form titles the category
 * from the folder's last path segment. CompareTo sorts categories by that segment as a number.
 */
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.ReferentialData;
using System;
using System.Collections.Generic;
using System.IO;

namespace BradaRa.Client.DataModels
{
    public sealed class MapGagCategoryDataModel : BaseDataModel<string>, IComparable<MapGagCategoryDataModel>
    {
        #region Membres privés

        private string _title;
        private readonly List<MapGagItemDataModel> _items;

        #endregion

        #region Propriétés

        public List<MapGagItemDataModel> Items
        {
            get { return _items; }
        }

        public string Title 
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        #endregion

        #region Constructeurs

        public MapGagCategoryDataModel(string data)
            : base(data) 
        {
            _items = new List<MapGagItemDataModel>();
            // The title is the text after the last backslash, for example a folder ending in \6
            // gives "Magnitude maximale 6". With no backslash, LastIndexOf returns -1 and the
            // whole string is used.
            _title = "Magnitude maximale " + data.Substring(data.LastIndexOf('\\') + 1);

            var files = Directory.GetFiles(data, "*.jpg");
            foreach (var item in files)
            {
                // Files with an underscore, such as the _Print.jpg variants the items look for,
                // are not listed as maps of their own.
                if (Path.GetFileName(item).Contains("_"))
                    continue;
                _items.Add(new MapGagItemDataModel(item, this));
            }
        }

        /// <summary>
        /// Takes an explicit title, and gives every item the fixed name "Carte globale" instead of
        /// one looked up from its file name.
        /// </summary>
        public MapGagCategoryDataModel(string data, string title)
            : base(data)
        {
            _items = new List<MapGagItemDataModel>();
            _title = title;

            var files = Directory.GetFiles(data, "*.jpg");
            foreach (var item in files)
            {
                if (Path.GetFileName(item).Contains("_"))
                    continue;
                _items.Add(new MapGagItemDataModel(item, this, "Carte globale"));
            }
        }

        #endregion

        #region Méthodes - IComparable

        /// <summary>
        /// Folders ending in a number sort in ascending numeric order, for example 5 before 12, and
        /// folders with non-numeric endings come after all numeric ones. Two non-numeric folders
        /// compare as equal.
        /// </summary>
        public int CompareTo(MapGagCategoryDataModel other)
        {
            int magnitude, otherMagnitude;
            if (!int.TryParse(_data.Substring(_data.LastIndexOf('\\') + 1), out magnitude))
                return int.TryParse(other.GetData().Substring(other.GetData().LastIndexOf('\\') + 1), out otherMagnitude) ? 1 : 0;
            if (!int.TryParse(other.GetData().Substring(other.GetData().LastIndexOf('\\') + 1), out otherMagnitude))
                return -1;
            return magnitude.CompareTo(otherMagnitude);
        }

        #endregion
    }
}
