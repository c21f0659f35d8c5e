/*
 * Shows a dialog that either downloads linked images into local storage or deletes the local
 * copies, each job running on its own BackgroundWorker. Each worker loop sends a progress report
 * to the UI thread and then spins on a pending flag until the UI handler clears it, so counters
 * and the free-space answer are updated before the loop goes on. A download is started with
 * WebClient.OpenReadAsync, and the worker sleeps until the completion handler clears the
 * downloading flag. When either job finishes, the storage browser is reloaded and the OK button is
 * enabled again.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Browser;
#endregion

namespace UnderGradFlash {
	public partial class LinkedImagesWindow:ChildWindow {
		#region Nested Types (1)

		// Progress messages sent from the loader to the UI thread
		private enum LoaderState {
			ItemStarted=0,
			DownloadProgress=1,
			ItemFailed=2,
			RequestSpace=3
		}
		#endregion Nested Types


		#region Fields (18)

		private StorageSystem storageSystem;
		private BackgroundWorker loaderWorker;
		private WebClient webClient;
		/// <summary>
		/// Queue of asset elements to download; the loader loop walks it and rewrites each
		/// element's Path once its file is stored.
		/// </summary>
		private List<XElement> unloadedAssets;
		private XElement currentAsset;
		private int processedCount;
		private int loadTotal;
		private int failedCount;
		private Int64 requiredSpace;
		/// <summary>
		/// Answer from the UI thread's free-space request, read by the worker after the handshake;
		/// false stops the download loop.
		/// </summary>
		private bool spaceGranted;
		private bool downloading;
		/// <summary>
		/// Handshake flag: set by the worker before a report and cleared by Loader_ProgressChanged
		/// on the UI thread.
		/// </summary>
		private bool loaderProgressPending;
		private BackgroundWorker unloaderWorker;
		private List<XElement> loadedAssets;
		private XElement currentLoadedAsset;
		private int deletedCount;
		private int deleteTotal;
		private bool unloaderProgressPending;
		#endregion Fields


		#region Constructors (1)

		// Constructor
		public LinkedImagesWindow() {
			InitializeComponent();
			storageSystem=Storage.MainStorage;
			webClient=new WebClient();
			loaderWorker=new BackgroundWorker();
			unloaderWorker=new BackgroundWorker();
			// Both lists must exist before InitializeLoader and InitializeUnloader run, because
			// their reset methods call Clear on them.
			unloadedAssets=new List<XElement>();
			loadedAssets=new List<XElement>();
			InitializeLoader();
			InitializeUnloader();
			this.Closing+=LinkedImagesWindow_Closing;
		}
		#endregion Constructors


		#region Methods (18)


		#region Loader Functions (9)

		// Public Functions (1)

		public void LoadLinkedImages() {
			ResetLoader();
			unloadedAssets=Storage.UnloadedLinkedImageAssets;
			loadTotal=unloadedAssets.Count;
			// Stays disabled until Loader_RunWorkerCompleted enables it again.
			OKButton.IsEnabled=false;
			this.Show();
			loaderWorker.RunWorkerAsync();
		}

		// Private Functions (8)

		// Register event handlers on background worker
		private void InitializeLoader() {
			ResetLoader();
			loaderWorker.WorkerSupportsCancellation=true;
			loaderWorker.WorkerReportsProgress=true;
			loaderWorker.DoWork+=Loader_DoWork;
			loaderWorker.ProgressChanged+=Loader_ProgressChanged;
			loaderWorker.RunWorkerCompleted+=Loader_RunWorkerCompleted;
		}

		// Reset for loader
		private void ResetLoader() {
			currentAsset=null;
			unloadedAssets.Clear();
			processedCount=0;
			loadTotal=0;
			failedCount=0;
			requiredSpace=0L;
			// Starts as true, so the loop continues unless a RequestSpace round trip is refused.
			spaceGranted=true;
			downloading=false;
			loaderProgressPending=false;
			UnloaderStatus.Visibility=Visibility.Collapsed;
			ProgressMessage.Text="Downloading media, please wait...";
			LoaderStatus.Visibility=Visibility.Visible;
			LoaderProgressBar1.Value=0;
			LoaderProgressBar2.IsIndeterminate=false;
			LoaderProgressBar2.Value=0;
		}

		// Report progress to background worker and wait until it has been handled
		private void ReportLoaderProgress(LoaderState state) {
			loaderProgressPending=true;
			loaderWorker.ReportProgress(0,state);
			// Blocks the worker thread until the UI thread has handled this exact report.
			while(loaderProgressPending) {
				Thread.Sleep(1);
			}
		}

		private void Loader_ProgressChanged(object sender,ProgressChangedEventArgs e) {
			// UserState holds the boxed enum; any other payload gives null, and the handler
			// returns without clearing the flag.
			LoaderState? state=e.UserState as LoaderState?;
			if(!state.HasValue) {
				return;
			}
			switch(state.GetValueOrDefault()) {
			case LoaderState.ItemStarted:
				processedCount++;
				// Integer percentage of items started; for example, the 3rd of 4 items gives 300/4
				// = 75.
				LoaderProgressBar1.Value=100*processedCount/loadTotal;
				LoaderProgressBar2.Value=0;
				LoaderProgressBar2.IsIndeterminate=true;
				LoaderStatusText.Text="Downloading: "+processedCount.ToString()+" of "+loadTotal.ToString()+" complete";
				break;
			case LoaderState.DownloadProgress:
				LoaderProgressBar2.Value=e.ProgressPercentage;
				LoaderProgressBar2.IsIndeterminate=false;
				break;
			case LoaderState.ItemFailed:
				failedCount++;
				break;
			case LoaderState.RequestSpace:
				// The free-space request runs on the UI thread; the waiting worker then reads
				// spaceGranted.
				spaceGranted=storageSystem.RequestFreeSpace(requiredSpace);
				break;
			}
			loaderProgressPending=false;
		}

		private void Loader_RunWorkerCompleted(object sender,RunWorkerCompletedEventArgs e) {
			// Runs on the UI thread; the bars are set to full even after a cancel or an early
			// stop.
			LoaderProgressBar1.Value=100;
			LoaderProgressBar2.Value=100;
			LoaderProgressBar2.IsIndeterminate=false;
			if(failedCount>0) {
				ProgressMessage.Text+="  ...download complete.";
				// For example, with 1 failure out of 4 it reads "1 of 4 downloads failed (maybe
				// try again)".
				ProgressMessage.Text+="  "+failedCount.ToString()+" of "+loadTotal.ToString()+" downloads failed (maybe try again)";
			}
			else {
				ProgressMessage.Text+="  ...download successful!";
			}
			// RunWorkerCompletedEventArgs.Result throws when the run was cancelled, so it is read
			// only when the run was not.
			if(!e.Cancelled) {
				Exception error=e.Result as Exception;
				if(error!=null) {
					MessageBox.Show(error.Message);
				}
			}
			// Reloads the storage browser so it shows the changed files.
			App.Instance.MainContent.StorageBrowser.Unload();
			App.Instance.MainContent.StorageBrowser.Load();
			OKButton.IsEnabled=true;
		}

		// Called by background worker to download each unloaded linked image
		private void Loader_DoWork(object sender,DoWorkEventArgs e) {
			e.Result=null;
			BackgroundWorker worker=sender as BackgroundWorker;
			try {
				foreach(XElement asset in unloadedAssets) {
					ReportLoaderProgress(LoaderState.ItemStarted);
					// Assets without a Path are still counted as started but are not downloaded.
					XAttribute pathAttribute=asset.Attribute("Path");
					if(pathAttribute!=null) {
						// The stored Path is HTML-encoded, so it is decoded before the Uri is
						// built.
						string address=System.Windows.Browser.HttpUtility.HtmlDecode(pathAttribute.Value);
						webClient.OpenReadCompleted+=WebClient_OpenReadCompleted;
						webClient.DownloadProgressChanged+=WebClient_DownloadProgressChanged;
						currentAsset=asset;
						downloading=true;
						webClient.OpenReadAsync(new Uri(address,UriKind.RelativeOrAbsolute));
						// Waits until WebClient_OpenReadCompleted clears the flag, so only one
						// download runs at a time.
						while(downloading) {
							Thread.Sleep(1);
						}
					}
					// Cancellation is checked only between items, after the current download has
					// finished.
					if(worker.CancellationPending) {
						e.Cancel=true;
						return;
					}
					// A refused space request ends the loop without marking the run as cancelled.
					if(!spaceGranted) {
						return;
					}
				}
			}
			catch(Exception ex) {
				// Any exception ends the whole loop; it is passed to the completed handler and
				// counted as one failure.
				e.Result=ex;
				ReportLoaderProgress(LoaderState.ItemFailed);
			}
		}

		// Report download progress to background worker
		private void WebClient_DownloadProgressChanged(object sender,DownloadProgressChangedEventArgs e) {
			// Unlike the other reports, this one does not wait for the handshake, so the WebClient
			// callback is never blocked.
			loaderWorker.ReportProgress(e.ProgressPercentage,LoaderState.DownloadProgress);
		}

		// Called by webclient when it's done
		private void WebClient_OpenReadCompleted(object sender,OpenReadCompletedEventArgs e) {
			WebClient client=sender as WebClient;
			// Detached here because it is attached again for every item in Loader_DoWork.
			client.OpenReadCompleted-=WebClient_OpenReadCompleted;
			if(e.Error!=null) {
				ReportLoaderProgress(LoaderState.ItemFailed);
			}
			else {
				using(Stream input=e.Result) {
					// A new GUID gives every downloaded file a unique name in the pictures folder.
					string fileName=System.Guid.NewGuid().ToString();
					string filePath=Path.Combine(Global.PicturesFolder,fileName);
					storageSystem.CreateDirectory(Global.PicturesFolder);
					try {
						// The full stream length is requested as free space before any bytes are
						// written.
						requiredSpace=input.Length;
						ReportLoaderProgress(LoaderState.RequestSpace);
						if(spaceGranted) {
							using(Stream output=storageSystem.OpenFileForWriting(filePath)) {
								StorageSystem.CopyStreams(input,output);
							}
							// Path now holds only the generated file name under
							// Global.PicturesFolder. The unloader rebuilds the full path from
							// this name, and Storage.Save persists the change.
							currentAsset.SetAttributeValue("Path",fileName);
							Storage.Save();
						}
						else {
							ReportLoaderProgress(LoaderState.ItemFailed);
						}
					}
					catch {
						// Removes a partly written file so a failed item leaves nothing behind.
						storageSystem.DeleteFile(filePath);
						ReportLoaderProgress(LoaderState.ItemFailed);
					}
				}
			}
			// Reached on both the error and the success path, which releases the worker's wait
			// loop.
			downloading=false;
		}
		#endregion Loader Functions


		#region Unloader Functions (6)

		// Public Functions (1)

		public void UnloadLinkedImages() {
			ResetUnloader();
			// Loads the list of assets whose Path names a local file; deleteTotal fixes the
			// denominator for the progress bar.
			loadedAssets=Storage.LoadedLinkedImageAssets;
			deleteTotal=loadedAssets.Count;
			OKButton.IsEnabled=false;
			this.Show();
			unloaderWorker.RunWorkerAsync();
		}

		// Private Functions (5)

		// Reset for unloader
		private void ResetUnloader() {
			currentLoadedAsset=null;
			// Empties the list; UnloadLinkedImages then replaces it with the storage's current
			// list.
			loadedAssets.Clear();
			deletedCount=0;
			deleteTotal=0;
			unloaderProgressPending=false;
			LoaderStatus.Visibility=Visibility.Collapsed;
			UnloaderStatus.Visibility=Visibility.Visible;
			ProgressMessage.Text="Deleting media, please wait...";
			UnloaderProgressBar.Value=0;
		}

		// It is used to initialize background worker
		private void InitializeUnloader() {
			ResetUnloader();
			unloaderWorker.WorkerSupportsCancellation=true;
			unloaderWorker.WorkerReportsProgress=true;
			unloaderWorker.DoWork+=Unloader_DoWork;
			unloaderWorker.ProgressChanged+=Unloader_ProgressChanged;
			unloaderWorker.RunWorkerCompleted+=Unloader_RunWorkerCompleted;
		}

		// It is used to update progress bar
		private void Unloader_ProgressChanged(object sender,ProgressChangedEventArgs e) {
			UnloaderStatusText.Text="Deleted: "+deletedCount.ToString()+" of "+deleteTotal.ToString()+" Items";
			// For example, the 2nd of 5 items gives 200/5 = 40.
			UnloaderProgressBar.Value=100*deletedCount/deleteTotal;
			// Releases the worker, which waits on this flag after each report.
			unloaderProgressPending=false;
		}

		// It is called after background worker is completed.
		private void Unloader_RunWorkerCompleted(object sender,RunWorkerCompletedEventArgs e) {
			UnloaderProgressBar.Value=100;
			ProgressMessage.Text+="  ...deletion successful!";
			if(!e.Cancelled) {
				// As in the loader, Result is read only when the run was not cancelled.
				Exception error=e.Result as Exception;
				if(error!=null) {
					MessageBox.Show(error.Message);
				}
			}
			App.Instance.MainContent.StorageBrowser.Unload();
			App.Instance.MainContent.StorageBrowser.Load();
			OKButton.IsEnabled=true;
		}

		// Called by background worker to delete each loaded linked image
		private void Unloader_DoWork(object sender,DoWorkEventArgs e) {
			e.Result=null;
			try {
				BackgroundWorker worker=sender as BackgroundWorker;
				foreach(XElement asset in loadedAssets) {
					currentLoadedAsset=asset;
					// Counted before the report, so the bar includes the item about to be deleted.
					deletedCount++;
					unloaderProgressPending=true;
					worker.ReportProgress(0);
					while(unloaderProgressPending) {
						Thread.Sleep(1);
					}
					XAttribute pathAttribute=asset.Attribute("Path");
					if(pathAttribute!=null) {
						string fileName=pathAttribute.Value;
						string filePath=Path.Combine(Global.PicturesFolder,fileName);
						// The Path attribute is removed and the change saved before the file is
						// deleted.
						pathAttribute.Remove();
						Storage.Save();
						storageSystem.DeleteFile(filePath);
					}
					// Like the loader, the unloader sees a cancel request only after the current
					// item.
					if(worker.CancellationPending) {
						e.Cancel=true;
						return;
					}
				}
			}
			catch(Exception ex) {
				// An exception stops the remaining deletions and is shown by the completed
				// handler.
				e.Result=ex;
			}
		}
		#endregion Unloader Functions


		#region Event handling (3)

		// Cancels a running download, loader or unloader when the window closes.
		private void LinkedImagesWindow_Closing(object sender,CancelEventArgs e) {
			// Cancel requests reach the workers only between items.
			if(webClient.IsBusy) {
				webClient.CancelAsync();
			}
			if(loaderWorker.IsBusy) {
				loaderWorker.CancelAsync();
			}
			if(unloaderWorker.IsBusy) {
				unloaderWorker.CancelAsync();
			}
		}


		#region OK and Cancel buttons (2)

		// Executes when the OK button is clicked.
		private void OKButton_Click(object sender,RoutedEventArgs e) {
			// OK is enabled only after a load or unload has finished.
			this.DialogResult=true;
		}

		// Executes when the Cancel button is clicked.
		private void CancelButton_Click(object sender,RoutedEventArgs e) {
			this.DialogResult=false;
		}
		#endregion OK and Cancel buttons

		#endregion Event handling
		#endregion Methods
	}
}
