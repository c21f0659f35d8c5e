/*
 * Runs backups, restores, snapshot deletion and transfers between the local and isolated stores
 * for the data file and the pictures folder, showing progress in a child window. Each public
 * starter sets the title and a progress bar whose maximum is a picture file count, then starts a
 * BackgroundWorker that copies or deletes one picture per progress report; all but Delete first
 * request storage space. Workers catch their own exceptions into the DoWork result, so each
 * completion handler shows the message, closes the dialog with true and raises Done with a status
 * and a success flag. Snapshots sit under the backup folder in subfolders named by a tick count,
 * which Restore and Delete rebuild from their time argument.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using Telerik.Windows;
using System.IO;

namespace UnderGradFlash
{
    /// <summary>
    /// 備份與復存
    /// </summary>
    public partial class BackupRestore : ChildWindow
    {
        /// <summary>
        /// 完成事件
        /// </summary>
        public event EventHandler<BackupRestoreArgs> Done;
        /// <summary>
        /// 當完成時被呼叫
        /// </summary>
        /// <param name="e">事件變數</param>
        protected virtual void OnDone(BackupRestoreArgs e)
        {
            // Raises Done with this window as sender, and does nothing when there are no
            // subscribers. Every completion handler calls this only after setting DialogResult.
            if (Done != null)
                Done(this, e);
        }
        /// <summary>
        /// 備份與復存
        /// </summary>
        public BackupRestore()
        {
            // Required to initialize variables
            InitializeComponent();
        }
        /// <summary>
        /// 計算資料夾大小
        /// </summary>
        /// <param name="s">儲存系統</param>
        /// <param name="folder">目標資料夾</param>
        /// <returns></returns>
        static long GetSize(StorageSystem s, string folder)
        {
            // The data file counts toward the total even when it is missing only if
            // GetFileSize tolerates that; the pictures folder is checked first so an absent folder
            // adds nothing instead of throwing.
            long size=s.GetFileSize(Path.Combine(folder, Global.DataFileName));
            if (s.DirectoryExists(Path.Combine (folder,Global.PicturesFolder)))
                foreach (string di in s.GetFileNames(Path.Combine(folder, Global.PicturesFolder)))
                    size += s.GetFileSize(Path.Combine(Path.Combine(folder, Global.PicturesFolder), di));
            // The total is the data file size plus the size of each name GetFileNames returns for
            // the pictures folder; for example, a 10-byte data file with pictures of 5 and 7 bytes
            // gives 22.
            return size;
        }
        /// <summary>
        /// 顯示一個錯誤訊息視窗
        /// </summary>
        /// <param name="ex">目標例外</param>
        static void ShowError(Exception ex)
        {
            // Shows only the exception's message. The starters use this for failures before a
            // worker runs, while worker failures reach the user through the completion handlers
            // instead.
            MessageBox.Show(ex.Message, "系統發生錯誤", MessageBoxButton.OK);
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        /// <summary>
        /// 啟動備份
        /// </summary>
        /// <returns>若備份啟動成功則傳回真值</returns>
        public bool Backup()
        {
            // True means only that the worker was started, not that the backup succeeded; the
            // outcome arrives later through Done.
            bool ret = false;
            try
            {
                // The empty folder measures the live data at the storage root, so the space
                // request covers one full snapshot of the data file plus every picture file.
                long size = GetSize(Storage.MainStorage, "");
                // If the backup store refuses the space, no title, bar or worker is set up and
                // false is returned without a message.
                if (Storage.BackupStorage.RequestFreeSpace(size))
                {
                    Title = "正在備份…";
                    progressBar1.Minimum = 0;
                    // The bar counts picture files only, one step per copied picture, and the data
                    // file copy takes no step; with 3 pictures the bar goes 0, 1, 2, 3.
                    progressBar1.Maximum =Storage.MainStorage.GetFileNames(Global.PicturesFolder).Count ();
                    {
                        progressBar1.Value = 0;
                        // Handlers are attached before RunWorkerAsync so that no event is missed.
                        // ProgressChanged and RunWorkerCompleted are raised through the starting
                        // thread's synchronization context, which is why the bar is touched there
                        // and never inside DoWork.
                        BackgroundWorker backupWorker = new BackgroundWorker();
                        backupWorker.WorkerReportsProgress = true;
                        backupWorker.DoWork += new DoWorkEventHandler(backupWorker_DoWork);
                        backupWorker.ProgressChanged += new ProgressChangedEventHandler(backupWorker_ProgressChanged);
                        backupWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backupWorker_RunWorkerCompleted);
                        backupWorker.RunWorkerAsync();
                        // Backup, Restore and Delete do not call Show themselves, while
                        // ImportIsolatedStorage and ExportIsolatedStorage do.
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            return ret;
        }

        private void backupWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Each report advances the bar by one and ignores the percentage passed, so the bar
            // depends on exactly one ReportProgress call per picture file.
            progressBar1.Value++;
        }

        private void backupWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker catches its own exceptions into Result, so e.Error stays null and Result
            // is the only failure signal; it is either null or an Exception.
            if (e.Result != null)
                MessageBox.Show(((Exception)(e.Result)).Message);
            // The dialog closes with true even after a failure, so callers must read the outcome
            // from the Done argument's flag.
            this.DialogResult = true;
            // Done reports success only when the worker stored no error.
            OnDone(new BackupRestoreArgs(RestoreStatus.BackupDone, e.Result == null));
        }

        private void backupWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Result starts as null, so a run that throws nothing reads as a success in the
            // completion handler.
            e.Result = null;
            int progress = 0;
            try
            {
                // The folders are created parent first, from the backup root to the snapshot
                // folder to its pictures folder, before any file is copied into them.
                Storage.BackupStorage.CreateDirectory(Global.BackupFolder);
                // The snapshot folder is named by the current tick count, so a run at Ticks 12345
                // writes into a folder named 12345 under the backup folder. Restore and Delete
                // find it again only from a DateTime with that same Ticks value.
                string dataPath = Path.Combine(Global.BackupFolder, DateTime.Now.Ticks.ToString());
                Storage.BackupStorage.CreateDirectory(dataPath);
                string picturesPath = Path.Combine(dataPath, Global.PicturesFolder);
                Storage.BackupStorage.CreateDirectory(picturesPath);
                // The data file is copied before the pictures, so it is already in the snapshot if
                // the picture loop later throws.
                Storage.BackupStorage.CopyFrom(Storage.MainStorage, Global.DataFileName, Path.Combine(dataPath,Global.DataFileName));
                // The counter is incremented before each report, so the nth picture reports n,
                // matching the maximum that Backup set.
                foreach (string f in Storage.MainStorage.GetFileNames(Global.PicturesFolder))
                {
                    Storage.BackupStorage.CopyFrom(Storage.MainStorage, Path.Combine(Global.PicturesFolder, f), Path.Combine(picturesPath, f));
                    (sender as BackgroundWorker).ReportProgress(++progress);
                }
            }
            catch (Exception ex)
            {
                // A failure stops the remaining copies and leaves the partly filled snapshot
                // folder in place. The exception reaches the completion handler through Result.
                e.Result = ex;
            }

        }
        /// <summary>
        /// 啟動復存
        /// </summary>
        /// <param name="point">復存時間</param>
        /// <returns>若復存樹啟動成功則傳回真值</returns>
        public bool Restore(DateTime? point)
        {
            bool ret = false;
            try
            {
                // A null point starts nothing and returns false without any message.
                if (point.HasValue)
                {
                    // The path is rebuilt from point's ticks to match the name the backup worker
                    // gave the snapshot. Despite its name, data holds the snapshot's pictures
                    // folder, not the data file.
                    string restore = Path.Combine(Global.BackupFolder, point.Value.Ticks.ToString());
                    string data = Path.Combine(restore, Global.PicturesFolder);
                    // Space is measured from the snapshot itself, not from the main store's
                    // current contents, and then requested on the main store.
                    long size = GetSize(Storage.BackupStorage, restore);
                    if (Storage.MainStorage.RequestTotalSpace(size))
                    {
                        Title = "正在復存…";
                        progressBar1.Minimum = 0;
                        progressBar1.Maximum =Storage.BackupStorage.GetFileNames(data).Count ();
                        progressBar1.Value = 0;
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.WorkerReportsProgress = true;
                        bw.DoWork += new DoWorkEventHandler(restoreWorker_DoWork);
                        bw.ProgressChanged += new ProgressChangedEventHandler(restoreWorker_ProgressChanged);
                        bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(restoreWorker_RunWorkerCompleted);
                        // Point is passed as the worker argument and turned back into the same
                        // path inside the worker.
                        bw.RunWorkerAsync(point);
                        ret = true;
                    }
                }
            }
            catch (Exception e)
            {
                ShowError(e);
            }
            return ret;
        }

        private void restoreWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value++;
        }

        private void restoreWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
                MessageBox.Show(((Exception)(e.Result)).Message);
            this.DialogResult = true;
            // Reports RestoreDone, with success true only when Result is null; the dialog has
            // already closed either way.
            OnDone(new BackupRestoreArgs(RestoreStatus.RestoreDone, e.Result == null));
        }

        private void restoreWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = null;
            int progress = 0;
            try
            {
                // Restore starts this worker only when point has a value, so reading Value here
                // does not throw for a null.
                DateTime? p = (DateTime?)e.Argument;
                string restore = Path.Combine(Global.BackupFolder, p.Value.Ticks.ToString());
                string data = Path.Combine(restore, Global.PicturesFolder);
                // The current data file and pictures folder are removed before copying, so a
                // failure part-way leaves the main store holding only some of the snapshot's
                // files.
                Storage.MainStorage.DeleteFile(Global.DataFileName);
                Storage.MainStorage.DeleteDirectory(Global.PicturesFolder);
                // The pictures folder is recreated empty so that every snapshot file lands in a
                // fresh folder and no record outside the snapshot survives.
                Storage.MainStorage.CreateDirectory(Global.PicturesFolder);
                // Each snapshot picture is copied under the same file name into the emptied main
                // pictures folder, one progress step each.
                foreach (string f in Storage.BackupStorage.GetFileNames(data))
                {
                    Storage.MainStorage.CopyFrom(Storage.BackupStorage, Path.Combine(data, f), Path.Combine(Global.PicturesFolder, f));
                    (sender as BackgroundWorker).ReportProgress (++progress);
                }
                // The data file is copied last, after all picture files.
                Storage.MainStorage.CopyFrom(Storage.BackupStorage, Path.Combine(restore, Global.DataFileName), Global.DataFileName);
            }
            catch (Exception ex)
            {
                // The stored exception makes the completion handler show its message and report
                // RestoreDone as failed, whatever the deletions above already removed.
                e.Result = ex;
            }
        }
        /// <summary>
        /// 啟動刪除
        /// </summary>
        /// <param name="point">欲刪除的時間</param>
        /// <returns>若刪除啟動成功則傳回真值。</returns>
        public bool Delete(DateTime? point)
        {
            bool ret = false;
            try
            {
                // Unlike Backup and Restore, no space is requested here, because the worker only
                // deletes files.
                if (point.HasValue)
                {
                    string restore = Path.Combine(Global.BackupFolder, point.Value.Ticks.ToString());
                    string data = Path.Combine(restore, Global.PicturesFolder);
                    Title = "正在刪除…";
                    progressBar1.Minimum = 0;
                    // The bar counts the snapshot's picture files, and removing the snapshot
                    // folder at the end adds no step.
                    progressBar1.Maximum =Storage.BackupStorage.GetFileNames(data).Count ();
                    progressBar1.Value = 0;
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.WorkerReportsProgress = true;
                    bw.DoWork += new DoWorkEventHandler(deleteWorker_DoWork);
                    bw.ProgressChanged += new ProgressChangedEventHandler(deleteWorker_ProgressChanged);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(deleteWorker_RunWorkerCompleted);
                    // Point travels to the worker as its argument, in the same way as for Restore.
                    bw.RunWorkerAsync(point);
                    ret = true;
                }
            }
            catch (Exception e)
            {
                ShowError(e);
            }
            return ret;
        }

        private void deleteWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value++;
        }

        private void deleteWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
                MessageBox.Show(((Exception)(e.Result)).Message);
            this.DialogResult = true;
            // Reports Delete, with success true only when no exception was stored.
            OnDone(new BackupRestoreArgs(RestoreStatus.Delete, e.Result == null));
        }

        private void deleteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = null;
            int progress = 0;
            try
            {
                DateTime? p = (DateTime?)e.Argument;
                string restore = Path.Combine(Global.BackupFolder, p.Value.Ticks.ToString());
                string data = Path.Combine(restore, Global.PicturesFolder);
                // Each picture file is deleted and reported on its own before the snapshot folder
                // is removed.
                foreach (string di in Storage.BackupStorage.GetFileNames(data))
                {
                    Storage.BackupStorage.DeleteFile(Path.Combine(data, di));
                    (sender as BackgroundWorker).ReportProgress(++progress);
                }
                // This removes the snapshot folder, which by now holds only the emptied records
                // folder and the data file.
                Storage.BackupStorage.DeleteDirectory(restore);
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }
        /// <summary>
        /// 從隔離模式回復
        /// </summary>
        public void ImportIsolatedStorage()
        {
            // Copies from the local store into the isolated one. There is no return value, so a
            // refused space request leaves the window unshown, and nothing in this method reports
            // it.
            try
            {
                // Space is measured on the local source and requested on the isolated target.
                long size = GetSize(StorageSystemLocal.Instance, "");
                StorageSystem source = StorageSystemLocal.Instance;
                StorageSystem target = StorageSystemIsolated.Instance;
                if (target.RequestTotalSpace(size))
                {
                    Title = "正在回復…";
                    progressBar1.Minimum = 0;
                    // The maximum is the local picture count, one step per copied picture.
                    progressBar1.Maximum =source.GetFileNames(Global.PicturesFolder).Count ();
                    progressBar1.Value = 0;
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.WorkerReportsProgress = true;
                    bw.DoWork += new DoWorkEventHandler(importWorker_DoWork);
                    bw.ProgressChanged += new ProgressChangedEventHandler(importWorker_ProgressChanged);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(importWorker_RunWorkerCompleted);
                    bw.RunWorkerAsync();
                    // Show is called right after the worker starts; an exception before this point
                    // leaves the window hidden and shows only the error message.
                    this.Show();
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void importWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value++;
        }

        private void importWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
                MessageBox.Show(((Exception)(e.Result)).Message);
            this.DialogResult = true;
            // Reports IsolatedImported, with success true only when Result is null.
            OnDone(new BackupRestoreArgs(RestoreStatus.IsolatedImported, e.Result == null));
        }

        private void importWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = null;
            int progress = 0;
            try
            {
                // The worker uses the same Instance members as the starter, so it copies between
                // the same two stores that were measured.
                StorageSystem source = StorageSystemLocal.Instance;
                StorageSystem target = StorageSystemIsolated.Instance;
                // The isolated copy of the data file and pictures folder is cleared first so
                // that the import fully replaces it.
                target.DeleteFile(Global.DataFileName);
                target.DeleteDirectory(Global.PicturesFolder);
                // When the local store has no pictures folder, only the data file is copied and
                // the bar stays at zero.
                if (source.DirectoryExists(Global.PicturesFolder))
                {
                    // The target's pictures folder is recreated only when the source has one, so a
                    // source without pictures leaves the target without that folder.
                    target.CreateDirectory(Global.PicturesFolder);
                    foreach (string di in source.GetFileNames(Global.PicturesFolder))
                    {
                        target.CopyFrom(source, Path.Combine(Global.PicturesFolder, di), Path.Combine(Global.PicturesFolder, di));
                        (sender as BackgroundWorker).ReportProgress(++progress);
                    }
                }
                // The data file is copied last, whether or not the source had a pictures folder.
                target.CopyFrom(source, Global.DataFileName, Global.DataFileName);
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }
        /// <summary>
        /// 匯出至隔離模式
        /// </summary>
        public void ExportIsolatedStorage()
        {
            try
            {
                // The direction is the reverse of import: size is measured on the isolated store
                // and space is requested on the local one.
                long size = GetSize(StorageSystemIsolated.Instance, "");
                StorageSystem target = StorageSystemLocal.Instance;
                if (target.RequestTotalSpace(size))
                {
                    Title = "正在轉移…";
                    progressBar1.Minimum = 0;
                    // The maximum is the isolated store's picture count, one step per copied
                    // picture.
                    progressBar1.Maximum =StorageSystemIsolated.Instance.GetFileNames(Global.PicturesFolder).Count ();
                    progressBar1.Value = 0;
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.WorkerReportsProgress = true;
                    bw.DoWork += new DoWorkEventHandler(exportWorker_DoWork);
                    bw.ProgressChanged += new ProgressChangedEventHandler(exportWorker_ProgressChanged);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(exportWorker_RunWorkerCompleted);
                    bw.RunWorkerAsync();
                    // As with import, the window is shown right after the worker starts.
                    this.Show();
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        private void exportWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value++;
        }

        private void exportWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
                MessageBox.Show(((Exception)(e.Result)).Message);
            this.DialogResult = true;
            // Reports IsolatedExported, with success true only when Result is null.
            OnDone(new BackupRestoreArgs(RestoreStatus.IsolatedExported, e.Result == null));
        }

        private void exportWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = null;
            int progress = 0;
            try
            {
                // The source is the isolated store and the target the local one, so the copy body
                // matches the import worker line for line.
                StorageSystem source = StorageSystemIsolated.Instance;
                StorageSystem target = StorageSystemLocal.Instance;
                // The local data file and pictures folder are cleared before any copy, in the same
                // order as import.
                target.DeleteFile(Global.DataFileName);
                target.DeleteDirectory(Global.PicturesFolder);
                if (source.DirectoryExists(Global.PicturesFolder))
                {
                    target.CreateDirectory(Global.PicturesFolder);
                    foreach (string di in source.GetFileNames(Global.PicturesFolder))
                    {
                        target.CopyFrom(source, Path.Combine(Global.PicturesFolder, di), Path.Combine(Global.PicturesFolder, di));
                        (sender as BackgroundWorker).ReportProgress(++progress);
                    }
                }
                // The data file is copied last, after any pictures.
                target.CopyFrom(source, Global.DataFileName, Global.DataFileName);
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }
    }
}
