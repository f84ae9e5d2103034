// Stand-in for MahApps.Metro's WindowCommands (the package is not served here): its items in a row.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
	/// <summary>
	/// Commands of a <see cref="MetroWindow"/>, laid out in a row
	/// </summary>
	public class WindowCommands : ItemsControl
	{
		static WindowCommands()
		{
			DefaultStyleKeyProperty.OverrideMetadata( typeof(WindowCommands), new FrameworkPropertyMetadata( typeof(WindowCommands) ) );
		}
	}
}
