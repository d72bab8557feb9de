using System;
using System.Linq;
using System.Windows;

namespace SonicStudio3
{
    /// <summary>
    /// Starts the program: "/audio" selects the audio tab, "/rec" the recording tab.
    /// </summary>
    public class App : Application
    {
        public static bool ShowAudio;
        public static bool ShowRec;

        [STAThread]
        public static void Main(string[] args)
        {
            // Set before the page is created: its constructor reads them.
            ShowAudio = args.Contains("/audio", StringComparer.OrdinalIgnoreCase);
            ShowRec = args.Contains("/rec", StringComparer.OrdinalIgnoreCase);
            new App().Run(new Window { Content = MainPage.GetSingleton() });
        }
    }
}
