// Stand-in for InputDeviceCOMDllLib, the maker's key-capture COM server, which cannot be had here.
// It captures the next key pressed in this program (a modifier alone does not end it) and hands the
// client (modifiers << 8) | virtual-key code, modifiers as in RegisterHotKey: Alt 1, Ctrl 2, Shift 4, Win 8.
// Only the members ShortcutInput calls.
using System.Windows.Input;

namespace InputDeviceCOMDllLib
{
    public interface ICaptureNotificationClient
    {
        void CaptureCancelled();
        void CaptureCompleted(int keycode);
    }

    public interface ICapture
    {
        void CancelCapture();
        void Capture(ICaptureNotificationClient client);
    }

    public class CaptureClass : ICapture
    {
        private ICaptureNotificationClient _client;

        public void Capture(ICaptureNotificationClient client)
        {
            CancelCapture();
            _client = client;
            InputManager.Current.PreProcessInput += OnPreProcessInput;
        }

        public void CancelCapture()
        {
            Stop()?.CaptureCancelled();
        }

        private ICaptureNotificationClient Stop()
        {
            var client = _client;
            _client = null;
            InputManager.Current.PreProcessInput -= OnPreProcessInput;
            return client;
        }

        private void OnPreProcessInput(object sender, PreProcessInputEventArgs e)
        {
            var args = e.StagingItem.Input as KeyEventArgs;
            if (args == null || args.RoutedEvent != Keyboard.KeyDownEvent)
                return;
            var key = args.Key == Key.System ? args.SystemKey : args.Key;
            switch (key)
            {
                case Key.LeftShift: case Key.RightShift: case Key.LeftCtrl: case Key.RightCtrl:
                case Key.LeftAlt: case Key.RightAlt: case Key.LWin: case Key.RWin:
                    return;
            }
            args.Handled = true;
            Stop().CaptureCompleted((int)Keyboard.Modifiers << 8 | KeyInterop.VirtualKeyFromKey(key));
        }
    }
}
