/*
 * Presents the page-size setting for one kind of list as five boolean choices, from 20 to 100
 * items. The constructor reads the stored size for its SettingPageTypes value and marks the
 * matching flag without any notification. After that, setting any flag to true writes its size
 * back into the matching MainViewModel.Instance.Settings property.
 */
using BradaRa.Client.ViewModels.Core;
using System;

namespace BradaRa.Client.ViewModels.ControlModels
{
    public sealed class SettingPagesControlModel : BaseControlModel
    {
        #region Fields

        private bool _page20;
        private bool _page40;
        private bool _page60;
        private bool _page80;
        private bool _page100;
        /// <summary>
        /// A new Guid string per instance, so no two instances share a GroupName value.
        /// </summary>
        private string _groupName;
        /// <summary>
        /// Selects which Settings property GetValue reads and SetValue writes.
        /// </summary>
        private SettingPageTypes _type;

        #endregion

        #region Properties

        public string GroupName
        {
            get { return _groupName; }
        }

        public bool Page20
        {
            get { return _page20; }
            set
            {
                if (_page20 != value)
                {
                    _page20 = value;
                    OnPropertyChanged("Page20");

                    // Only a selection writes the setting. Clearing a flag writes nothing, and
                    // this model never clears the other flags itself; the same applies to all five
                    // setters.
                    if (_page20)
                    {
                        SetValue(20);
                    }
                }
            }
        }

        public bool Page40
        {
            get { return _page40; }
            set
            {
                if (_page40 != value)
                {
                    _page40 = value;
                    OnPropertyChanged("Page40");

                    if (_page40)
                    {
                        SetValue(40);
                    }
                }
            }
        }

        public bool Page60
        {
            get { return _page60; }
            set
            {
                if (_page60 != value)
                {
                    _page60 = value;
                    OnPropertyChanged("Page60");

                    if (_page60)
                    {
                        SetValue(60);
                    }
                }
            }
        }

        public bool Page80
        {
            get { return _page80; }
            set
            {
                if (_page80 != value)
                {
                    _page80 = value;
                    OnPropertyChanged("Page80");

                    if (_page80)
                    {
                        SetValue(80);
                    }
                }
            }
        }

        public bool Page100
        {
            get { return _page100; }
            set
            {
                if (_page100 != value)
                {
                    _page100 = value;
                    OnPropertyChanged("Page100");

                    if (_page100)
                    {
                        SetValue(100);
                    }
                }
            }
        }

        #endregion

        #region Constructors

        public SettingPagesControlModel(SettingPageTypes type)
        {
            _page20 = false;
            _page40 = false;
            _page60 = false;
            _page80 = false;
            _page100 = false;

            _type = type;
            _groupName = Guid.NewGuid().ToString();

            // Sizes other than 20, 40, 60 and 80, such as 100, 50 or 0, select Page100. The fields
            // are set directly, so construction makes no SetValue call and raises no change
            // notification.
            switch (GetValue(type))
            {
                case 20: _page20 = true; break;
                case 40: _page40 = true; break;
                case 60: _page60 = true; break;
                case 80: _page80 = true; break;
                default: _page100 = true; break;
            }
        }

        #endregion

        #region Methods.Private

        /// <summary>
        /// Any type other than Collection, Gallery and Night reads as 100.
        /// </summary>
        private long GetValue(SettingPageTypes type)
        {
            if (type == SettingPageTypes.Collection) return MainViewModel.Instance.Settings.PageCollection;
            else if (type == SettingPageTypes.Gallery) return MainViewModel.Instance.Settings.PageGallery;
            else if (type == SettingPageTypes.Night) return MainViewModel.Instance.Settings.PageNight;
            return 100;
        }

        /// <summary>
        /// Writes nothing for a type other than the three known ones.
        /// </summary>
        private void SetValue(long value)
        {
            if (_type == SettingPageTypes.Collection)
            {
                MainViewModel.Instance.Settings.PageCollection = value;
            }
            else if (_type == SettingPageTypes.Gallery)
            {
                MainViewModel.Instance.Settings.PageGallery = value;
            }
            else if (_type == SettingPageTypes.Night)
            {
                MainViewModel.Instance.Settings.PageNight = value;
            }
        }

        #endregion
    }
}
