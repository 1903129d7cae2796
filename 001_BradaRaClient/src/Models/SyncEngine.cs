using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace BradaRa.Client.Models
{
    /// <summary>
    /// The operation planned on an item of a synchronization
    /// </summary>
    public enum SyncStatus
    {
        New,
        Update,
        Delete
    }

    /// <summary>
    /// An operation of a synchronization (file or directory)
    /// </summary>
    public sealed class SyncData
    {
        #region Properties

        public bool IsDirectory { get; set; }

        public string PathDestination { get; set; }

        public string PathOrigin { get; set; }

        public SyncStatus Status { get; set; }

        #endregion
    }

    /// <summary>
    /// A file to copy (source to target) or to delete (source only) by the save synchronization
    /// </summary>
    public sealed class SyncFile
    {
        #region Properties

        public bool IsHidden { get; }

        public string Source { get; }

        public string Target { get; }

        public bool ToDelete { get; }

        #endregion

        #region Constructors

        public SyncFile(string source, string target, bool isHidden)
        {
            Source = source;
            Target = target;
            IsHidden = isHidden;
            ToDelete = false;
        }

        public SyncFile(string source)
        {
            Source = source;
            ToDelete = true;
        }

        #endregion
    }

    /// <summary>
    /// The progress of a synchronization
    /// </summary>
    public sealed class SyncProgressEventArgs : EventArgs
    {
        #region Properties

        public int Current { get; }

        public int Total { get; }

        #endregion

        #region Constructors

        public SyncProgressEventArgs(int current, int total)
        {
            Current = current;
            Total = total;
        }

        #endregion
    }

    /// <summary>
    /// Compares an origin directory with a destination directory and makes the destination up to date
    /// </summary>
    public sealed class SyncEngine
    {
        #region Fields

        private volatile bool _cancel;

        #endregion

        #region Events

        public event EventHandler<SyncProgressEventArgs> SyncStart;
        public event EventHandler<SyncProgressEventArgs> SyncProgess;
        public event EventHandler SyncEnd;
        public event ErrorEventHandler SyncError;

        #endregion

        #region Methods

        /// <summary>
        /// Stops the synchronization in progress after the current item
        /// </summary>
        public void Cancel()
        {
            _cancel = true;
        }

        /// <summary>
        /// Deletes the empty directories under a root (the root itself is kept when isRoot)
        /// </summary>
        /// <param name="path">The directory</param>
        /// <param name="isRoot">Indicates that the directory is the root to keep</param>
        public void DeleteEmptyDir(string path, bool isRoot)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            foreach (string directory in Directory.GetDirectories(path))
            {
                DeleteEmptyDir(directory, false);
            }
            if (!isRoot && Directory.GetFileSystemEntries(path).Length == 0)
            {
                Directory.Delete(path, false);
            }
        }

        /// <summary>
        /// Lists the operations that make the destination like the origin
        /// </summary>
        /// <param name="origin">The origin directory</param>
        /// <param name="destination">The destination directory</param>
        /// <param name="strict">Mirror: also deletes what the origin does not have</param>
        /// <returns>The operations</returns>
        public List<SyncData> Estimate(string origin, string destination, bool strict)
        {
            List<SyncData> list = new List<SyncData>();
            EstimateAddOrModify(origin, destination, list);
            if (strict)
            {
                EstimateDelete(origin, destination, list);
            }

            return list;
        }

        /// <summary>
        /// Estimates then synchronizes on the calling thread
        /// </summary>
        /// <param name="origin">The origin directory</param>
        /// <param name="destination">The destination directory</param>
        /// <param name="strict">Mirror: also deletes what the origin does not have</param>
        public void EstimateAndSync(string origin, string destination, bool strict)
        {
            foreach (SyncData item in Estimate(origin, destination, strict))
            {
                Process(item);
            }
        }

        /// <summary>
        /// Synchronizes the operations on a background thread
        /// </summary>
        /// <param name="items">The operations of the estimate</param>
        public void SyncWithThread(List<SyncData> items)
        {
            _cancel = false;
            new Thread(() => Sync(items)) { IsBackground = true, Priority = ThreadPriority.Normal }.Start();
        }

        private void EstimateAddOrModify(string origin, string destination, List<SyncData> list)
        {
            foreach (string file in Directory.GetFiles(origin))
            {
                FileInfo originInfo = new FileInfo(file);
                FileInfo destinationInfo = new FileInfo(Path.Combine(destination, originInfo.Name));
                if (!destinationInfo.Exists)
                {
                    list.Add(new SyncData { PathOrigin = file, PathDestination = destinationInfo.FullName, Status = SyncStatus.New });
                }
                else if (originInfo.Length != destinationInfo.Length || originInfo.LastWriteTimeUtc != destinationInfo.LastWriteTimeUtc)
                {
                    list.Add(new SyncData { PathOrigin = file, PathDestination = destinationInfo.FullName, Status = SyncStatus.Update });
                }
            }
            foreach (string directory in Directory.GetDirectories(origin))
            {
                string equivalent = Path.Combine(destination, Path.GetFileName(directory));
                if (!Directory.Exists(equivalent))
                {
                    list.Add(new SyncData { IsDirectory = true, PathOrigin = directory, PathDestination = equivalent, Status = SyncStatus.New });
                }
                EstimateAddOrModify(directory, equivalent, list);
            }
        }

        private void EstimateDelete(string origin, string destination, List<SyncData> list)
        {
            if (!Directory.Exists(destination))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(destination))
            {
                string equivalent = Path.Combine(origin, Path.GetFileName(file));
                if (!File.Exists(equivalent))
                {
                    list.Add(new SyncData { PathOrigin = equivalent, PathDestination = file, Status = SyncStatus.Delete });
                }
            }
            foreach (string directory in Directory.GetDirectories(destination))
            {
                string equivalent = Path.Combine(origin, Path.GetFileName(directory));
                if (!Directory.Exists(equivalent))
                {
                    list.Add(new SyncData { IsDirectory = true, PathOrigin = equivalent, PathDestination = directory, Status = SyncStatus.Delete });
                }
                else
                {
                    EstimateDelete(equivalent, directory, list);
                }
            }
        }

        private void Process(SyncData item)
        {
            if (item.Status == SyncStatus.Delete)
            {
                if (item.IsDirectory)
                {
                    if (Directory.Exists(item.PathDestination)) Directory.Delete(item.PathDestination, true);
                }
                else
                {
                    File.Delete(item.PathDestination);
                }
                return;
            }
            FileAttributes attributes = File.GetAttributes(item.PathOrigin);
            if (item.IsDirectory)
            {
                DirectoryInfo info = Directory.CreateDirectory(item.PathDestination);
                if (attributes.HasFlag(FileAttributes.Hidden))
                {
                    info.Attributes |= FileAttributes.Hidden;
                }
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(item.PathDestination));
            File.Copy(item.PathOrigin, item.PathDestination, true);
            File.SetLastWriteTimeUtc(item.PathDestination, File.GetLastWriteTimeUtc(item.PathOrigin));
            if (attributes.HasFlag(FileAttributes.Hidden))
            {
                File.SetAttributes(item.PathDestination, File.GetAttributes(item.PathDestination) | FileAttributes.Hidden);
            }
        }

        private void Sync(List<SyncData> items)
        {
            try
            {
                SyncStart?.Invoke(this, new SyncProgressEventArgs(0, items.Count));
                for (int i = 0; i < items.Count && !_cancel; i++)
                {
                    Process(items[i]);
                    SyncProgess?.Invoke(this, new SyncProgressEventArgs(i + 1, items.Count));
                }
                SyncEnd?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                SyncError?.Invoke(this, new ErrorEventArgs(ex));
            }
        }

        #endregion
    }
}
