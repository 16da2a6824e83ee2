/*
 * Loads resources through WpfUtil before InitializeComponent builds the XAML content.
 */
using Daldevik.Utility;
using System.Windows;
using System.Windows.Controls;

namespace Daldevik.Core.Mvvm.Views.Component
{
	/// <summary>
	/// Interaction logic for SyncControlView.xaml
	/// </summary>
	public partial class SyncControlView : UserControl
	{
		public SyncControlView()
		{
			WpfUtil.LoadResources(this);
			InitializeComponent();
		}
	}
}
