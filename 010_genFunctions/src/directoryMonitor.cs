/*
 * Tracks the names of files in one directory that match a '|'-separated list of patterns, and
 * calls a caller-supplied callback when that set changes. start creates one FileSystemWatcher per
 * pattern. Their Created and Deleted handlers update the shared _files list under a lock and
 * invoke the callback. Reading files and calling moveFile rescan the directory through
 * getCurrentFiles. Set path, fileTypeFilter and the callback (through doFileProcess) before start,
 * because the handlers and the rescan split and invoke them directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace genFunctions
{
    public class directoryMonitor
    {
        public string path { get; set; }
        public string fileTypeFilter { get; set; }
        /// <summary>
        /// Each read rescans the directory and returns the shared list itself. While the watchers
        /// are enabled and files exist, a read also sleeps one second and runs the callback.
        /// </summary>
        public List<string> files
        {
            get
            {
                getCurrentFiles();
                return _files;
            }
        }
        private List<string> _files = new List<string>();
        private List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
        public delegate void processFiles();
        public processFiles extDelegateProcessFile;

        public directoryMonitor() { }
        public void doFileProcess(processFiles processfiles)
        {
            this.extDelegateProcessFile = processfiles;
        }
        /// <summary>
        /// Both handlers run on watcher threads and lock _files while touching it.
        /// </summary>
        private void OnNewFile(Object source, FileSystemEventArgs e)
        {
            lock (_files)
            {
                // A name already present, for example one added by a rescan, is skipped, so a
                // duplicate Created event does not run the callback again.
                if (!_files.Contains(e.Name))
                {
                    _files.Add(e.Name);
                    extDelegateProcessFile.Invoke();
                }
            }
        }
        private void onDeleteFile(Object source, FileSystemEventArgs e)
        {
            lock (_files)
            {
                _files.Remove(e.Name);
            }
            // The callback runs outside the lock, and it runs even when the deleted name was not
            // in the list.
            extDelegateProcessFile.Invoke();
        }
        public bool moveFile(string destinationPath, string fileName)
        {
            bool returnValue = true;
            try
            {
                // Both paths get a trailing backslash so they can be joined with fileName. The
                // change to path stays on the object, so "C:\in" becomes "C:\in\".
                if (destinationPath.Substring(destinationPath.Length - 1, 1) != @"\")
                {
                    destinationPath = destinationPath + @"\";
                }
                if (path.Substring(path.Length - 1, 1) != @"\")
                {
                    path = path + @"\";
                }

                // The destination copy is deleted only when a source exists, because File.Move
                // fails if the target file already exists.
                if (File.Exists(path + fileName) && File.Exists(destinationPath + fileName))
                {
                    File.Delete(destinationPath + fileName);
                }
                if (File.Exists(path + fileName))
                {
                    File.Move(path + fileName, destinationPath + fileName);
                }
            }
            catch (System.IO.IOException)
            {
                // Only IOException yields false. Other exceptions, such as
                // UnauthorizedAccessException, still propagate after the rescan in finally.
                returnValue = false;
            }
            finally
            {
                // The rescan runs on every outcome, so the list matches the directory after the
                // move, and it may run the callback.
                getCurrentFiles();
            }
            return returnValue;
        }
        public void start()
        {
            try
            {
                // Only the empty string is rejected here. A null path reaches Directory.Exists,
                // which returns false, so the "does not exist" exception is thrown.
                if (path != string.Empty)
                {
                    if (Directory.Exists(path))
                    {
                        // FileSystemWatcher.Filter holds one pattern, so "*.txt|*.csv" gets two
                        // watchers on the same path.
                        string[] fileTypes = fileTypeFilter.Split('|');
                        watchers.Clear();
                        foreach (string filetypeFilter in fileTypes)
                        {
                            FileSystemWatcher watcher = new FileSystemWatcher();
                            watcher.Filter = filetypeFilter;
                            watcher.Created += new FileSystemEventHandler(OnNewFile);
                            watcher.Deleted += new FileSystemEventHandler(this.onDeleteFile);
                            watcher.Path = path;
                            watcher.EnableRaisingEvents = true;
                            watchers.Add(watcher);
                        }
                        // The initial scan runs after the watchers are enabled, so files already
                        // present trigger one callback.
                        getCurrentFiles();
                    }
                    else
                    {
                        throw new ArgumentException("El directorio no existe.", "path");
                        
                    }
                }
                else
                {
                    throw new ArgumentException("El parametro no puede estar vacío.", "path");
                    
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        public void stop()
        {
            foreach (FileSystemWatcher watcher in watchers)
            {
                // The watchers are only disabled. getCurrentFiles tests
                // watchers[0].EnableRaisingEvents, so after stop, rescans no longer run the
                // callback.
                watcher.EnableRaisingEvents = false;
            }
            
            
        }
        
        private void getCurrentFiles()
        {
            try
            {
                lock (_files)
                {
                // The list is cleared and refilled while holding the same lock the handlers use,
                // so a handler waits until the rebuild finishes.
                _files.Clear();

                string[] fileTypes = fileTypeFilter.Split('|');
                foreach (string filetypeFilter in fileTypes)
                {
                    string[] fileList = Directory.GetFiles(path, filetypeFilter);
                    foreach (string fileName in fileList)
                    {
                        // Names are stored without their directory. A file matched by two
                        // overlapping patterns is kept once.
                        if (!_files.Contains(Path.GetFileName(fileName)))
                        {
                            _files.Add(Path.GetFileName(fileName));
                        }
                    }
                }
                }
            }
            catch (Exception)
            {
                // On a failure such as a missing directory, the list keeps whatever was gathered
                // so far. The finally block still runs after this return.
                return;
            }
            finally
            {
                // The callback runs after a one-second pause, and only when files are listed and
                // the first watcher is enabled.
                if (_files.Count > 0 & watchers.Count > 0 && watchers[0].EnableRaisingEvents)
                {
                    System.Threading.Thread.Sleep(1000);
                    extDelegateProcessFile.Invoke();
                }
            }
        }
    }
}
