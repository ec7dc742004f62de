// Stand-in for the Hardcodet.NotifyIcon.Wpf package (namespace Hardcodet.Wpf.TaskbarNotification), which is not
// served here: the members the main window calls, handing the tray work on to H.NotifyIcon.Wpf. That package maps
// the same XML namespace to its own TaskbarIcon, so its compile assets stay in this project (PrivateAssets).
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using H.NotifyIcon.Core;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
	public enum BalloonIcon
	{
		None,
		Info,
		Warning,
		Error
	}

	/// <summary>
	/// Tray icon with balloon tips. Its image, tool tip, Visibility, DataContext and ContextMenu are passed on to
	/// the H.NotifyIcon tray icon.
	/// </summary>
	public class TaskbarIcon : FrameworkElement
	{
		public static readonly DependencyProperty IconSourceProperty =
			DependencyProperty.Register(nameof(IconSource), typeof(ImageSource), typeof(TaskbarIcon));

		public static readonly DependencyProperty ToolTipTextProperty =
			DependencyProperty.Register(nameof(ToolTipText), typeof(string), typeof(TaskbarIcon));

		private readonly H.NotifyIcon.TaskbarIcon m_Icon = new H.NotifyIcon.TaskbarIcon();

		public ImageSource IconSource
		{
			get { return (ImageSource)GetValue(IconSourceProperty); }
			set { SetValue(IconSourceProperty, value); }
		}

		public string ToolTipText
		{
			get { return (string)GetValue(ToolTipTextProperty); }
			set { SetValue(ToolTipTextProperty, value); }
		}

		public event RoutedEventHandler TrayBalloonTipClicked;

		public event RoutedEventHandler TrayBalloonTipClosed;

		public TaskbarIcon()
		{
			m_Icon.TrayBalloonTipClicked += (s, e) => TrayBalloonTipClicked?.Invoke(this, e);
			m_Icon.TrayBalloonTipClosed += (s, e) => TrayBalloonTipClosed?.Invoke(this, e);
			// The H.NotifyIcon icon is not in the visual tree, so it is created here.
			Loaded += (s, e) => m_Icon.ForceCreate(enablesEfficiencyMode: false);
			Unloaded += (s, e) => m_Icon.Dispose();
		}

		public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
		{
			m_Icon.ShowNotification(title, message, (NotificationIcon)symbol);
		}

		public void CloseBalloon()
		{
			m_Icon.ClearNotifications();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == VisibilityProperty)
				m_Icon.Visibility = Visibility;
			else if (e.Property == ContextMenuProperty)
				m_Icon.ContextMenu = ContextMenu;
			else if (e.Property == DataContextProperty)
				m_Icon.DataContext = DataContext;
			else if (e.Property == IconSourceProperty)
				m_Icon.IconSource = IconSource;
			else if (e.Property == ToolTipTextProperty)
				m_Icon.ToolTipText = ToolTipText;
		}
	}
}
