/*
 * Wraps one directory and loads its FITS files as AstroFileDataModel items. Items are comparable
 * by folder name for sorting. It can count or list the files matching a filter code, which is
 * resolved against the filters in Source settings. The file list starts as an empty list and is
 * only replaced through the Files setter.
 */
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BradaRa.Client.DataModels
{
    public sealed class AstroDirectoryDataModel : BaseDataModel<String>, IComparable<AstroDirectoryDataModel>
    {
        #region Members

        private List<AstroFileDataModel> _files;
        private Boolean _isSelected;

        #endregion

        #region Properties

        public String DirectorySource => _data;

        public List<AstroFileDataModel> Files
        {
            get => _files;
            set
            {
                if (_files != value)
                {
                    _files = value;
                    OnPropertyChanged("Files");
                }
            }
        }

        public Boolean IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Text after the last backslash; with no backslash, LastIndexOf gives -1 and the whole
        /// path is returned.
        /// </summary>
        public String Name => _data.Substring(_data.LastIndexOf('\\') + 1);

        #endregion

        #region Constructors

        public AstroDirectoryDataModel(String data)
            : base(data)
        {
            _isSelected = true;
            _files = new List<AstroFileDataModel>();
            // The "*.fit*" pattern is wider than IsFits, which accepts only ".fit" or ".fits",
            // case-insensitively; for example "a.fitz" is listed here but rejected below.
            var files = Directory.GetFiles(data, "*.fit*");
            if (files != null && files.Length > 0)
            {
                foreach (var file in files)
                {
                    var item = new AstroFileDataModel(file);
                    if (item.IsValid && item.IsFits)
                    {
                        _files.Add(item);
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Orders by Name using culture-sensitive String.CompareTo.
        /// </summary>
        public Int32 CompareTo(AstroDirectoryDataModel other)
        {
            return Name.CompareTo(other.Name);
        }

        /// <summary>
        /// A blank filter, or a code that matches no configured filter, resolves to null, so the
        /// count is of files whose parsed Filter is null. Codes are compared exactly here, while
        /// AstroFileDataModel matches them case-insensitively.
        /// </summary>
        public Int32 CountFilesByFilter(String filter)
        {
            Int32 count = 0;
            AstroFilterDataModel fltr = null;
            if (!String.IsNullOrWhiteSpace(filter))
            {
                fltr = MainViewModel.Instance.Source.Settings.Filters.Where(p => p.Code == filter).FirstOrDefault();
            }
            foreach (var file in _files)
            {
                if (file.Filter == fltr)
                {
                    count += 1;
                }
            }
            return count;
        }

        /// <summary>
        /// Uses the same filter resolution as CountFilesByFilter and returns a new list, which is
        /// empty when nothing matches.
        /// </summary>
        public List<AstroFileDataModel> GetFilesByFilter(String filter)
        {
            var filtered = new List<AstroFileDataModel>();
            AstroFilterDataModel fltr = null;
            if (!String.IsNullOrWhiteSpace(filter))
            {
                fltr = MainViewModel.Instance.Source.Settings.Filters.Where(p => p.Code == filter).FirstOrDefault();
            }
            foreach (var file in _files)
            {
                if (file.Filter == fltr)
                {
                    filtered.Add(file);
                }
            }
            return filtered;
        }

        #endregion
    }
}
