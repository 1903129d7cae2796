/*
 * Reads the change log embedded in the assembly, turns each non-blank entry into a data model, and
 * exposes the list and a selected entry for binding. Constructing the popup also stores the
 * running application version in the shared settings. The entries are disposed with the popup, and
 * Escape maps to the validate command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using BradaRa.Client.DataModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common;

namespace BradaRa.Client.ViewModels.Popups
{
    public sealed class ChangeLogPopupViewModel : PopupViewModel
    {
        #region Fields

        private ChangeLogDataModel _current;
        private  List<ChangeLogDataModel> _versions;
        #endregion

        #region Properties

        public ChangeLogDataModel Current
        {
            get
            {
                return _current;
            }
            set
            {
                if (_current != value)
                {
                    _current = value;
                    OnPropertyChanged(nameof(Current));
                }
            }
        }

        public List<ChangeLogDataModel> Versions
        {
            get
            {
                return _versions;
            }
            set
            {
                if (_versions != value)
                {
                    _versions = value;
                    OnPropertyChanged(nameof(Versions));
                }
            }
        }
        #endregion

        #region Constructor

        public ChangeLogPopupViewModel()
        {
            _versions = new List<ChangeLogDataModel>();
            // The version is stored as soon as the popup is constructed, before the resource is
            // read.
            MainViewModel.Instance.Settings.Version = MasterViewModel.Version;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BradaRa.Client.Assets.ChangeLogs.ChangeLog.txt"))
            {
                using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.Latin1))
                {
                    // CRLF breaks become semicolons and the text is then split on semicolons, so a
                    // semicolon inside a line also starts an entry: "a;b\r\nc" yields the three
                    // entries a, b and c.
                    foreach (string text in reader.ReadToEnd().Replace("\r\n", ";").Split(';'))
                    {
                        if (!string.IsNullOrWhiteSpace(text))
                            _versions.Add(new ChangeLogDataModel(text));
                    }
                }
            }
            // The first entry is selected. The resource must therefore hold at least one non-blank
            // entry, because indexing an empty list throws.
            _current = _versions[0];
        }
        #endregion

        #region Overrides

        protected override void OnDispose()
        {
            // The field is null after a first disposal, so a repeated dispose skips the loop.
            if(_versions != null)
            {
                foreach(ChangeLogDataModel version in _versions)
                    version.Dispose();
                _versions.Clear();
                _versions = null;
            }
        }

        protected override void OnInitializeKeyStates()
        {
            _keyStates = new List<KeyState>();
            _keyStates.Add(new KeyState(Key.Escape, ValidateCommand));
        }

        #endregion
    }
}
