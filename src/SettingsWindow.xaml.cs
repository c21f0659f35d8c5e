/*
 * A Silverlight child window for the user's settings: it reads play mode, auto prompt, card
 * gradient colors, linked-image counts and restore points from the Settings.Instance singleton and
 * from Storage into its controls, and writes them back. The color pickers edit the shared gradient
 * brushes in place the moment a color is chosen, so OK copies only the remaining fields before
 * calling Save, and Cancel calls Settings.Instance.Reload. Restore and delete hand the work to a
 * BackupRestore window, whose Done event comes back to BR_Done.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Telerik.Windows.Controls;
using System.Windows.Media;
using UnderGradFlash.Resources;


namespace UnderGradFlash
{
	public partial class SettingsWindow : ChildWindow
	{
		#region Constructor
		/// <summary>
		/// InitializeComponent must run first, because LoadSettings writes to the named controls it
		/// creates.
		/// </summary>
		public SettingsWindow()
		{
			//-----------------------------------------------------------------
			InitializeComponent();
			LoadSettings();
		} // SettingsWindow()
		#endregion // Constructor

		#region Private methods

		/// <summary>
		/// Reset also calls this, so the controls show the reset values.
		/// </summary>
		void LoadSettings()
		{			
			//-----------------------------------------------------------------
			if (Settings.Instance.PlayMode)
				optPlayNormal.IsChecked = true;
			else
				optPlaySpaced.IsChecked = true;
			chkPrompt.IsChecked = Settings.Instance.AutoPrompt;
			
			// Each card side keeps a two-stop gradient: stop 0 goes to the Start picker and stop 1
			// to the Stop picker.
			LoadColorPicker(FrontBkgndBrushStart, FrontBkgndBrushStop, Settings.Instance.CardFrontBackground);
			LoadColorPicker(BackBkgndBrushStart, BackBkgndBrushStop, Settings.Instance.CardBackBackground);

			LoadLinkedImages();
			LoadRestorePoints();
		} // LoadSettings()
		
		void LoadLinkedImages() 
		{
			//-----------------------------------------------------------------
			int TotalCount = Storage.LinkedImageAssets.Count;
			int LoadedCount = Storage.LoadedLinkedImageAssets.Count;
			
			LinkedImagesLoaded.Text = LoadedCount.ToString();
			LinkedImagesTotal.Text = TotalCount.ToString();

			// With 3 of 5 images loaded, both buttons are enabled; with 0 of 0, both are disabled.
			btnLoadLinkedImages.IsEnabled = LoadedCount < TotalCount;
			btnUnloadLinkedImages.IsEnabled = LoadedCount > 0;

			chkCheckLinkedImages.IsChecked = Settings.Instance.CheckLinkedImages;
		} // LoadLinkedImages()

		/// <summary>
		/// The list is cleared first so that a refresh after a delete does not add the same points
		/// twice.
		/// </summary>
		void LoadRestorePoints() 
		{
			//-----------------------------------------------------------------
			lbPoints.Items.Clear();
			foreach (DateTime Item in Storage.GetRestorePointList()) 
				lbPoints.Items.Add(Item);
		} // LoadRestorePoints()

		/// <summary>
		/// Bkgnd must be a LinearGradientBrush with at least two stops.
		/// </summary>
		void LoadColorPicker( BrushPickerDropDown Start, BrushPickerDropDown Stop, Brush Bkgnd )
		{
			//-----------------------------------------------------------------
			LinearGradientBrush lb = Bkgnd as LinearGradientBrush;
			Start.SelectedBrush = new SolidColorBrush(lb.GradientStops[0].Color);
			Stop.SelectedBrush = new SolidColorBrush(lb.GradientStops[1].Color); 
		} // LoadColorPicker()
		#endregion // Private methods

		#region Event handlers

		/// <summary>
		/// The color goes straight into the brush held by Settings.Instance, so it takes effect
		/// before OK is pressed; Cancel relies on Reload rather than on any copy kept here.
		/// </summary>
		private void BackBkgndBrushStart_SelectedBrushChanged( object sender, SelectedBrushEventArgs e )
		{
			//-----------------------------------------------------------------
			LinearGradientBrush lb = Settings.Instance.CardBackBackground as LinearGradientBrush;
			lb.GradientStops[0].Color = (e.SelectedBrush as SolidColorBrush).Color;
		}

		private void BackBkgndBrushStop_SelectedBrushChanged( object sender, SelectedBrushEventArgs e )
		{
			//-----------------------------------------------------------------
			LinearGradientBrush lb = Settings.Instance.CardBackBackground as LinearGradientBrush;
			lb.GradientStops[1].Color = (e.SelectedBrush as SolidColorBrush).Color;
		}

		private void FrontBkgndBrushStart_SelectedBrushChanged( object sender, SelectedBrushEventArgs e )
		{
			//-----------------------------------------------------------------
			LinearGradientBrush lb = Settings.Instance.CardFrontBackground as LinearGradientBrush;
			lb.GradientStops[0].Color = (e.SelectedBrush as SolidColorBrush).Color;
		}

		private void FrontBkgndBrushStop_SelectedBrushChanged( object sender, SelectedBrushEventArgs e )
		{
			//-----------------------------------------------------------------
			LinearGradientBrush lb = Settings.Instance.CardFrontBackground as LinearGradientBrush;
			lb.GradientStops[1].Color = (e.SelectedBrush as SolidColorBrush).Color;
		}

		/// <summary>
		/// IsChecked is a nullable bool, so comparing with true sends an unset state to spaced
		/// play.
		/// </summary>
		void OKButton_Click( object sender, RoutedEventArgs e )
		{
			//-----------------------------------------------------------------
			if (optPlayNormal.IsChecked == true)
				Settings.Instance.PlayMode = true;
			else
				Settings.Instance.PlayMode = false;

			Settings.Instance.AutoPrompt = chkPrompt.IsChecked.Value;

			Settings.Instance.CheckLinkedImages = chkCheckLinkedImages.IsChecked.Value;

			Settings.Instance.Save();

			// Setting DialogResult closes the ChildWindow.
			DialogResult = true;
		} // OKButton_Click()

		void CancelButton_Click( object sender, RoutedEventArgs e )
		{
			//-----------------------------------------------------------------
			Settings.Instance.Reload();
			DialogResult = false;
		} // CancelButton_Click()

		void BtnResetSettings_Click( object sender, RoutedEventArgs e )
		{
			//-----------------------------------------------------------------
			MessageBoxResult Result = MessageBox.Show( S.MSG_SURE_RESET_SETTINGS, S.CONFIRM_RESET_SETTINGS, MessageBoxButton.OKCancel );
			// Nothing changes unless the user confirms with OK.
			if (Result == MessageBoxResult.OK) {
				Settings.Instance.Reset();
				LoadSettings();
			}
		} // BtnResetSettings_Click()

		void btnRestore_Click( object sender, RoutedEventArgs e )
		{
			//-----------------------------------------------------------------
			if (lbPoints.SelectedItem == null)
				return;
			DateTime When = (DateTime)lbPoints.SelectedItem;
			BackupRestore BR = new BackupRestore();
			// Done is subscribed and the window shown only when Restore returns true. The storage
			// browser is unloaded before the restore, and BR_Done loads it again once the restore
			// finishes; this settings window closes straight away.
			if (BR.Restore(When)) {
				BR.Done += new EventHandler<BackupRestoreArgs>(BR_Done);
				App.Instance.MainContent.StorageBrowser.Unload();
				BR.Show();
				Close();
			}
		} // btnRestore_Click()

		void btnDelete_Click( object sender, RoutedEventArgs e )
		{
			//-----------------------------------------------------------------
			if (lbPoints.SelectedItem == null) 
				return;
			DateTime EndDateTime = (DateTime)lbPoints.SelectedItem;
			BackupRestore BR = new BackupRestore();
			// Unlike restore, this window stays open, so BR_Done can refresh the restore point
			// list after the delete.
			if (BR.Delete(EndDateTime)) {
				BR.Done += new EventHandler<BackupRestoreArgs>(BR_Done);
				BR.Show();
			}
		} // btnDelete_Click()

		/// <summary>
		/// A finished backup does nothing more, a restore reloads the storage browser, and a delete
		/// refreshes this list; other types are ignored.
		/// </summary>
		void BR_Done( object sender, EventArgs e )
		{
			//-----------------------------------------------------------------
			BackupRestoreArgs BRE = (BackupRestoreArgs)e;
			// Type is an int, so each RestoreStatus value is cast to compare.
			switch (BRE.Type) {
				case (int)RestoreStatus.BackupDone:
					return;
				case (int)RestoreStatus.RestoreDone:
					App.Instance.MainContent.StorageBrowser.Load();
					break;
				case (int)RestoreStatus.Delete:
					LoadRestorePoints();
					break;
			}
		} // BR_Done()

		void btnLoadLinkedImages_Click( object sender, RoutedEventArgs e )
		{
			//-----------------------------------------------------------------
			LinkedImagesWindow LI = new LinkedImagesWindow();
			LI.LoadLinkedImages();
			Close();
		} // btnLoadLinkedImages_Click()

		void btnUnloadLinkedImages_Click( object sender, RoutedEventArgs e )
		{
			//-----------------------------------------------------------------
			LinkedImagesWindow LI = new LinkedImagesWindow();
			LI.UnloadLinkedImages();
			Close();
		} // btnUnloadLinkedImages_Click()

		void FormatButton_Click( object sender, RoutedEventArgs e )
		{
			//-----------------------------------------------------------------
			DialogResult = true;
			FormatCardsDialog Dialog = new FormatCardsDialog();
			Dialog.Show();
		} // FormatButton_Click()

		#endregion // Event handlers
	} // SettingsWindow
} // UnderGradFlash namespace
