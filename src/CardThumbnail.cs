/*
 * Shows a bitmap preview of a CardFace. Setting CardFace stores a blank bitmap in the face's
 * Thumbnail, then places the face's vector canvas in a shared staging area of the main content.
 * When that canvas loads it is drawn, scaled, into a new bitmap, and each image asset on it
 * triggers one more render when its state first changes. The canvas field marks the only staged
 * canvas that still counts, so late events from a replaced canvas are ignored. Refresh rebuilds
 * the shown Border and Image, bound to the face's Thumbnail and to a background from Settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls;
using System.Windows.Media.Imaging;

namespace UnderGradFlash
{
	public class CardThumbnail : ContentControl
	{
		/// <summary>
		/// The canvas now staged for rendering, or null when none is; the load handlers compare
		/// against it to drop events from a canvas that has since been replaced.
		/// </summary>
		private Canvas canvas;

		public CardFace CardFace
		{
			get { return GetValue(CardFaceProperty) as CardFace; }
			set { SetValue(CardFaceProperty, value); }
		}

		public static readonly DependencyProperty CardFaceProperty =
			DependencyProperty.Register
			(
				"CardFace",
				typeof(CardFace),
				typeof(CardThumbnail),
				new PropertyMetadata(null, OnCardFaceChanged)
			);

		private static void OnCardFaceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			// The static property callback hands the change to the instance that owns the
			// property.
			CardThumbnail me = sender as CardThumbnail;

			me.OnCardFaceChanged();
		}

		private void OnCardFaceChanged()
		{
			// A cleared face draws nothing; the staged canvas of the old one is dropped.
			if (this.CardFace == null)
				CleanupCanvas();
			else
				OnRedraw();
		}

		private void OnRedraw(object sender, RoutedEventArgs e)
		{
			OnRedraw();
		}

		private void OnCleanup(object sender, RoutedEventArgs e)
		{
			CleanupCanvas();
		}

		private void OnRedraw()
		{
			// Removing any earlier canvas first keeps at most one staged canvas per thumbnail and
			// detaches its Loaded handler.
			CleanupCanvas();
			// A blank bitmap is shown until the real render finishes.
			this.CardFace.Thumbnail = CreateBlankThumbnail();
			Refresh();

			// Generate a new thumbnail from the vector graphics
			canvas = CardFace.GetCanvas();
			// The handler is attached before the canvas joins the staging area, so it is in place
			// when Loaded is raised.
			canvas.Loaded += new RoutedEventHandler(OnCanvasLoaded);

			// Installing the canvas into the visual tree is our trigger to
			// generate the actual thumbnail
			App.Instance.MainContent.ThumbnailStagingArea.Children.Add(canvas);
		}

		private void CleanupCanvas()
		{
			if (canvas != null)
			{
				// Removing through a new delegate works because delegates with the same target and
				// method compare equal.
				canvas.Loaded -= new RoutedEventHandler(OnCanvasLoaded);
				App.Instance.MainContent.ThumbnailStagingArea.Children.Remove(canvas);
				canvas = null;
			}
		}

		private void OnCanvasLoaded(object sender, RoutedEventArgs e)
		{
			var c = (sender as Canvas);
			// Unsubscribing here means each canvas is rendered from Loaded at most once.
			c.Loaded -= OnCanvasLoaded;
			if (c != canvas)
			{
				// Canvas changed while we were waiting.  Cancel.
				return;
			}

			// wait for assets to bind
			foreach (var child in c.Children)
			{
				// Each image asset gets one more render when its state first changes, since its
				// picture may not be drawn yet during this first pass.
				var imageAsset = child as ImageAsset;
				if (imageAsset != null)
					imageAsset.StateChanged += OnImageAssetLoading;
			}
			// Layout is forced so the children have sizes and positions before Render draws them.
			c.UpdateLayout();

			this.CardFace.Thumbnail = RenderThumbnail(c);

			Refresh();
		}
		void OnImageAssetLoading(object sender, EventArgs e)
		{
			var ia = sender as ImageAsset;
			ia.StateChanged -= OnImageAssetLoading;
			// The asset's parent is checked against the staged canvas, so an asset from a replaced
			// canvas does nothing.
			var c = ia.Parent as Canvas;
			if (c != canvas)
			{
				// Canvas changed while we were waiting.  Cancel.
				return;
			}
			c.UpdateLayout();
			this.CardFace.Thumbnail = RenderThumbnail(c);
			Refresh();
		}

		/// <summary>
		/// Render a 13:10 thumbnail, scaling to fit canvas into a 165x127 (maximum) thumbnail.
		/// </summary>
		public static ImageSource RenderThumbnail(Canvas canvas)
		{
			double cx = 165;
			// 165 * 10 / 13 is about 126.9; the int casts in the overload make the bitmap 165x126.
			double cy = cx * 10.0 / 13.0;
			return RenderThumbnail(canvas, cx, cy);
		}

		public static ImageSource RenderThumbnail(Canvas canvas, double cx, double cy)
		{
			WriteableBitmap b = new WriteableBitmap((int)cx, (int)cy);
			ScaleTransform t = new ScaleTransform();
			// Separate X and Y factors stretch the canvas to fill the bitmap, so Width and Height
			// must hold numbers; a canvas 660 wide gives ScaleX 0.25.
			t.ScaleX = cx / canvas.Width;
			t.ScaleY = cy / canvas.Height;
			b.Render(canvas, t);
			b.Invalidate();

			// Copy into readonly WriteableBitmap
			WriteableBitmap thumbnail = new WriteableBitmap((int)cx, (int)cy);
			// Both bitmaps have the same size, so each index of Pixels lines up.
			for (int i = 0; i < thumbnail.Pixels.Length; ++i)
				thumbnail.Pixels[i] = b.Pixels[i];
			thumbnail.Invalidate();

			return thumbnail;
		}

		public static ImageSource CreateBlankThumbnail()
		{
			double cx = 165;
			double cy = cx * 10.0 / 13.0;
			return new WriteableBitmap((int)cx, (int)cy);
		}

		private void Refresh()
		{
			var border = new Border();
			// The background is bound to the front or back setting in Settings, chosen by IsFront.
			var backBinding = new Binding(this.CardFace.IsFront ? "CardFrontBackground" : "CardBackBackground") { Source = Settings.Instance };
			border.SetBinding(Border.BackgroundProperty, backBinding);
			Image image = new Image();
			var imageBinding = new Binding("Thumbnail") { Source = this.CardFace };
			image.SetBinding(Image.SourceProperty, imageBinding);
			border.Child = image;
			// Replacing Content on each call makes the new Image read the Thumbnail just stored.
			this.Content = border;
		}
	}
}
