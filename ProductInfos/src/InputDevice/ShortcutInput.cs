/*
 * A read-only text box that shows a shortcut key code and captures a new one through a COM capture
 * object shared by every instance. Clicking the box starts a capture with this control as the
 * notification client, and losing focus cancels it. When a capture completes, the work is moved
 * onto the dispatcher. There the code is checked by the optional ValidateValue delegate and then
 * stored in Value. Storing it raises the instance ValueChanged event and the static
 * GlobalValueChanged. The Error property records how the capture ended.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

// ReSharper disable InconsistentNaming
namespace InputDevice
{
	public class ShortcutInput : TextBox, InputDeviceCOMDllLib.ICaptureNotificationClient
	{
		public delegate bool ValidateValueDelegate(uint shortcutValue);

		public delegate void ValueChangedDelegate(DependencyObject d, uint value);

		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(uint), typeof(ShortcutInput),
				new UIPropertyMetadata(0U, OnValueChanged));

		public static readonly DependencyProperty IsCapturingProperty =
			DependencyProperty.Register("IsCapturing", typeof(bool), typeof(ShortcutInput),
				new UIPropertyMetadata(false));

		public static readonly DependencyProperty ErrorProperty =
			DependencyProperty.Register("Error", typeof(Errors?), typeof(ShortcutInput),
				new UIPropertyMetadata(null));

		/// <summary>
		/// Every instance shares this object, and the first constructor creates it; if creation
		/// throws, it stays null, that control is disabled, and the next constructor tries again.
		/// </summary>
		private static InputDeviceCOMDllLib.ICapture _inputCapture = null;

		public ValidateValueDelegate ValidateValue;
		public static ValueChangedDelegate GlobalValueChanged;
		public static ValueChangedDelegate ValueUpdatedByUser;

		public ShortcutInput()
		{
			if (_inputCapture == null)
			{
				try
				{
					_inputCapture = new InputDeviceCOMDllLib.CaptureClass();
				}
				catch
				{
					IsEnabled = false;
				}
			}

			PreviewMouseLeftButtonUp += ShortcutInput_MouseUp;
			LostFocus += ShortcutInput_LostFocus;

			var converter = new ShortcutConverter();
			// A one-way binding makes Text follow Value through ShortcutConverter, and IsReadOnly
			// stops typing, so the text changes only when Value does.
			var binding = new Binding("Value") {Converter = converter, Source = this, Mode = BindingMode.OneWay,};
			SetBinding(TextProperty, binding);
			IsReadOnly = true;
		}

		private void ShortcutInput_LostFocus(object sender, RoutedEventArgs e)
		{
			_inputCapture.CancelCapture();
		}

		public event RoutedPropertyChangedEventHandler<uint> ValueChanged;

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var shortcutInput = d as ShortcutInput;
			if (shortcutInput != null)
			{
				var newValue = (uint) e.NewValue;
				var oldValue = (uint) e.OldValue;

				if (shortcutInput.ValueChanged != null)
				{
					shortcutInput.ValueChanged(d, new RoutedPropertyChangedEventArgs<uint>(oldValue, newValue));
				}
				if (GlobalValueChanged != null)
				{
					GlobalValueChanged(d, newValue);
				}
			}
		}

		public uint Value
		{
			get { return (uint) GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// Unlike setting Value directly, this also notifies the static ValueUpdatedByUser
		/// listeners, after the change events for the new value have already fired.
		/// </summary>
		public void SetUserValue(uint value)
		{
			Value = value;
			if (ValueUpdatedByUser != null)
			{
				ValueUpdatedByUser(this, value);
			}
		}
		public bool IsCapturing
		{
			get { return (bool) GetValue(IsCapturingProperty); }
			set { SetValue(IsCapturingProperty, value); }
		}

		public Errors? Error
		{
			get { return (Errors?) GetValue(ErrorProperty); }
			set { SetValue(ErrorProperty, value); }
		}

		#region ICaptureNotificationClient メンバ

		public void CaptureCancelled()
		{
			IsCapturing = false;
		}

		public void CaptureCompleted(int keycode)
		{
			// The dependency properties are changed through the dispatcher, so the update runs on
			// the control's thread whichever thread reports the capture.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
				{
					IsCapturing = false;
					var capturedKeycode = (uint) keycode;

					// A rejected code leaves Value unchanged and only sets Error.
					if (ValidateValue != null && !ValidateValue(capturedKeycode))
					{
						Error = Errors.InvalidShortcut;
						return;
					}
					SetUserValue(capturedKeycode);
					Error = Errors.OK;
				}));
		}

		#endregion

		private void ShortcutInput_MouseUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Cancelling first stops any capture already running on the shared object,
				// possibly one started by another control, before this control becomes the client.
				_inputCapture.CancelCapture();
				_inputCapture.Capture(this);
				IsCapturing = true;
			}
			catch
			{
				// Any failure to start capturing is reported through Error, and IsCapturing is
				// left as it was.
				Error = Errors.EngineIsNotReady;
			}
		}
	}
}
