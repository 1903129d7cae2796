/*
 * Wraps the per-night information record with change-notifying properties and resolves its stored
 * site ID to a site model from the main settings. The ignore list is kept in an observable
 * collection separate from the record. GetData writes the site ID and a fresh copy of that list
 * back into the record before returning it, so code saving the record has to go through GetData to
 * get current values.
 */
using System.Collections.ObjectModel;
using System.Linq;
using BradaRa.Client.Models;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels
{
    public sealed class NightInfoDataModel : BaseDataModel<NightInfo>
    {
        private ObservationSiteDataModel _site;
        private ObservableCollection<string> _filesToIgnore;

        public DateTime Date
        {
            get { return _data.Date; }
            set
            {
                if(_data.Date!=value)
                {
                    _data.Date=value;
                    OnPropertyChanged(nameof(Date));
                }
            }
        }

        public string Description
        {
            get { return _data.Description; }
            set
            {
                if(_data.Description!=value)
                {
                    _data.Description=value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public ObservableCollection<string> FilesToIgnore
        {
            get { return _filesToIgnore; }
        }

        public ObservationSiteDataModel Site
        {
            get { return _site; }
            set
            {
                if(_site!=value)
                {
                    _site=value;
                    OnPropertyChanged(nameof(Site));
                }
            }
        }

        public string Title
        {
            get { return _data.Title; }

            set
            {
                if(_data.Title!=value)
                {
                    _data.Title=value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        /// <summary>
        /// An ID that matches no configured site, or a null ID, leaves Site null.
        /// </summary>
        public NightInfoDataModel(NightInfo data):base(data)
        {
            // Initialisations
            _site=MainViewModel.Instance.Source.Settings.Sites.Where(p => p.ID==data.Site).FirstOrDefault();

            if(_data.FilesToIgnore!=null)
            {
                _filesToIgnore=new ObservableCollection<string>(_data.FilesToIgnore);
            }
            else
            {
                _filesToIgnore=new ObservableCollection<string>();
            }
        }

        /// <summary>
        /// Copies only the title, description and site from another record; Date and the ignore
        /// list are left unchanged. Each setter notifies only when its value differs.
        /// </summary>
        public void Update(NightInfo infos)
        {
            // Propiétés complémentaires
            Title=infos.Title;
            Description=infos.Description;
            Site=MainViewModel.Instance.Source.Settings.Sites.Where(p => p.ID==infos.Site).FirstOrDefault();
        }

        /// <summary>
        /// Clears both fields first, so a missing site or list is saved as null rather than leaving
        /// earlier values. The list is then rebuilt item by item as a new List.
        /// </summary>
        public override NightInfo GetData()
        {
            // Récupération des propriétés complémentaires
            _data.Site=null;
            _data.FilesToIgnore=null;

            if(_site!=null)
            {
                _data.Site=_site.ID;
            }

            if(_filesToIgnore!=null)
            {
                _data.FilesToIgnore=new List<string>();

                foreach (string file in _filesToIgnore)
                {
                    _data.FilesToIgnore.Add(file);
                }
            }

            return _data;
        }
    }
}
