using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;

namespace InputDevice
{
	/// <summary>
	/// Shows a shortcut value, (modifiers &lt;&lt; 8) | virtual-key code with the modifiers of
	/// ModifierKeys (Alt 1, Ctrl 2, Shift 4, Win 8), as "Ctrl+Shift+F5"; 0 is no shortcut and shows
	/// nothing.
	/// </summary>
	public class ShortcutConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var shortcut = (uint) value;
			if (shortcut == 0)
			{
				return "";
			}
			var key = new KeyConverter().ConvertToString(KeyInterop.KeyFromVirtualKey((int) (shortcut & 0xFF)));
			var modifiers = (ModifierKeys) ((shortcut >> 8) & 0xF);
			return modifiers == ModifierKeys.None ? key : new ModifierKeysConverter().ConvertToString(modifiers) + "+" + key;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The binding is one-way: the text never sets Value.
			throw new NotSupportedException();
		}
	}
}
