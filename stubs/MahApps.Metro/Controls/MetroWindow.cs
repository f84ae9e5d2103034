// Stand-in for MahApps.Metro's MetroWindow (the package is not served here): a plain Window
// that shows its RightWindowCommands in a strip across the top, above the content.
using System.Windows;
using System.Windows.Markup;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
	/// <summary>
	/// Window with commands on the right of its top strip
	/// </summary>
	public class MetroWindow : Window
	{
		/// <summary>
		/// Identifies the <see cref="RightWindowCommands"/> property
		/// </summary>
		public static readonly DependencyProperty RightWindowCommandsProperty =
			DependencyProperty.Register( nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow) );

		static MetroWindow()
		{
			DefaultStyleKeyProperty.OverrideMetadata( typeof(MetroWindow), new FrameworkPropertyMetadata( typeof(MetroWindow) ) );
		}

		/// <summary>
		/// Commands shown on the right of the top strip
		/// </summary>
		public WindowCommands RightWindowCommands
		{
			get => (WindowCommands) GetValue( RightWindowCommandsProperty );
			set => SetValue( RightWindowCommandsProperty, value );
		}
	}
}
