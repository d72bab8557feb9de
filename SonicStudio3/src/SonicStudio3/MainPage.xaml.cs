/*
 * Hosts the tabbed main page and publishes the most recently constructed instance through a static
 * field. The constructor picks the opening tab from the App flags, and audio takes precedence over
 * recording.
 */
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using System.Management;



using AudioDeviceManager;

namespace SonicStudio3
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : UserControl
    {
        public static MainPage Instance = null;
        
        /// <summary>
        /// Creates a page only when none exists yet. The constructor stores itself in Instance, so
        /// the new page is returned.
        /// </summary>
        public static MainPage GetSingleton()
        {
            if (Instance == null)
            {
                if (Instance == null)
                    {
                        new MainPage();
                    }

            }
            return Instance;
        }

        public MainPage()
        {
            // Every construction overwrites Instance, so GetSingleton returns the newest page.
            Instance = this;
            InitializeComponent();
            // If neither flag is set, the tab selected in the XAML stays in place.
            if(App.ShowAudio)
            {
                Tabs.SelectedItem = SonicStudioTabItem;
            }
            else if (App.ShowRec)
            {
                Tabs.SelectedItem = RecordStudioTabItem;
            }
        }

    }
}
