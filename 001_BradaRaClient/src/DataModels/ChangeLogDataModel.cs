/*
 * Loads the change log for one version from a text resource embedded in the client assembly and
 * sorts its lines into five lists according to the section header above them. The wrapped version
 * string builds the resource name and is also returned as Version. The lists are filled once in
 * the constructor, and the Have properties report which sections have entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels
{
    public sealed class ChangeLogDataModel : BaseDataModel<string>
    {
        #region Fields

        /// <summary>
        /// One list per section header; each starts empty, so a section missing from the file
        /// leaves its Have property false.
        /// </summary>
        private List<string> _info;
        private List<string> _add;
        private List<string> _modify;
        private List<string> _delete;
        private List<string> _bug;

        #endregion Fields

        #region Properties

        public List<string> Add
        {
            get { return _add; }
            set
            {
                if (_add != value)
                {
                    _add = value;
                    OnPropertyChanged(nameof(Add));
                }
            }
        }

        public List<string> Bug
        {
            get { return _bug; }
            set
            {
                if (_bug != value)
                {
                    _bug = value;
                    OnPropertyChanged(nameof(Bug));
                }
            }
        }

        public List<string> Delete
        {
            get { return _delete; }
            set
            {
                if (_delete != value)
                {
                    _delete = value;
                    OnPropertyChanged(nameof(Delete));
                }
            }
        }

        /// <summary>
        /// False for a null list, which a caller can assign through the setter, as well as for an
        /// empty one.
        /// </summary>
        public bool HaveAdd
        {
            get { return ((_add != null) && (_add.Count > 0)); }
        }

        public bool HaveBug
        {
            get { return ((_bug != null) && (_bug.Count > 0)); }
        }

        public bool HaveDelete
        {
            get { return ((_delete != null) && (_delete.Count > 0)); }
        }

        public bool HaveInfo
        {
            get { return ((_info != null) && (_info.Count > 0)); }
        }

        public bool HaveModify
        {
            get { return ((_modify != null) && (_modify.Count > 0)); }
        }

        public List<string> Info
        {
            get { return _info; }
            set
            {
                if (_info != value)
                {
                    _info = value;
                    OnPropertyChanged(nameof(Info));
                }
            }
        }

        public List<string> Modify
        {
            get { return _modify; }
            set
            {
                if (_modify != value)
                {
                    _modify = value;
                    OnPropertyChanged(nameof(Modify));
                }
            }
        }

        public string Version
        {
            get { return _data; }
        }

        #endregion Properties

        #region Constructors

        public ChangeLogDataModel(string version) : base(version)
        {
            _info = new List<string>();
            _add = new List<string>();
            _modify = new List<string>();
            _delete = new List<string>();
            _bug = new List<string>();

            // Récupère les données
            string content = string.Empty;
            // The name comes from the version: version 1.2.0 reads
            // BradaRa.Client.Assets.ChangeLogs.1.2.0.txt. If no resource has that name, the stream
            // is null and creating the StreamReader throws.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"BradaRa.Client.Assets.ChangeLogs.{version}.txt"))
            {
                // The text is decoded as Latin-1, so accented characters display correctly only if
                // the resource is stored in that encoding.
                using (StreamReader reader = new StreamReader(stream, Encoding.Latin1))
                {
                    content = reader.ReadToEnd();
                }
            }

            // Extrait les données
            content = content.Replace("\r\n", ";");
            // Because CRLF becomes a semicolon before the split, a semicolon inside an entry also
            // cuts it into two entries, while bare LF line endings do not split lines.
            string[] lines = content.Split(';');
            // Stays null until the first header, so any lines before it are dropped.
            List<string> list = null;
            foreach (string line in lines)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    // Headers must match exactly: "[add]", or "[Add] " with a trailing space, is
                    // not a header and is stored as an entry of the current section.
                    if (line == @"[Add]")
                        list = _add;
                    else if (line == @"[Modify]")
                        list = _modify;
                    else if (line == @"[Delete]")
                        list = _delete;
                    else if (line == @"[Bug]")
                        list = _bug;
                    else if (line == @"[Info]")
                        list = _info;
                    else if (list != null)
                        list.Add(line);
                }
            }
        }

        #endregion Constructors
    }
}
