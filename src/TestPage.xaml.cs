/*
 * Page whose constructor loads its XAML; its loaded, curtain mouse and bottom-resize handlers have
 * empty bodies, so those events do nothing when raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;

namespace UnderGradFlash
{
	public partial class TestPage : UserControl
	{
		public TestPage()
		{
			InitializeComponent();
		}

		private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
		{
		}

		void Curtain_MouseLeftButtonDown(object sender, EventArgs e)
		{
		}

		private void Curtain_MouseLeftButtonUp(object sender, EventArgs e)
		{
		}

		void Curtain_MouseMove(object sender, EventArgs e)
		{
		}

		private void ResizeWindowFromBottom(object sender, MouseButtonEventArgs e)
		{
		}
	}
}
