/*
 * Hosts three content pages and an ad page in one window. show makes one content area visible and
 * hides the other two, and each hide swaps that area's large button for its small one. An HTTP
 * endpoint is queried at construction, after each page switch and every 60 seconds to decide
 * whether the small Extra button appears. The window docks in the bottom-right corner and can
 * shift left to make room for the ad.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using log4net;
using log4net.Config;
using System.Reflection;
using System.Windows.Threading;
using System.ComponentModel;
using evmefen.Properties;
using System.Windows.Controls;

namespace evmefen
{
    /// <summary>
    /// Interaction logic for Evmefen.xaml
    /// </summary>
    public partial class Evmefen : Window
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Helper hp = new Helper();
        /// <summary>
        /// Each page is created once and kept for the window's lifetime. Switching only changes
        /// visibility, so a page keeps its state across switches.
        /// </summary>
        private EvmefenLive evmefen = new EvmefenLive();
        private Stasie2 stasie = new Stasie2();
        private EvmefenExtra extra = new EvmefenExtra();
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public Evmefen()
        {
            InitializeComponent();
            XmlConfigurator.Configure();

            hp.CheckInternet();
            LoadContent.Content = evmefen;
            LoadContent_stasie.Content = stasie;
            LoadContent_Extra.Content = extra;
            LoadAd.Content = new AdPage();
            // Only the live page starts visible; the other two areas stay collapsed until show
            // picks them.
            LoadContent_stasie.Visibility = Visibility.Collapsed;
            LoadContent_Extra.Visibility = Visibility.Collapsed;

            // Runs the check once now, because the first timer tick comes 60 seconds after load.
            CheckExtra();

            Loaded += MyWindow_Loaded;
        }

        private void MyWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // DispatcherTimer raises Tick on the UI thread, which lets CheckExtra set control
            // visibility directly.
            var timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(60);
            timer.Tick += CheckExtra;
            timer.Start();
        }

        public void CheckExtra(object sender, EventArgs e)
        {
            try
            {
                HttpClient client = new HttpClient
                {
                    BaseAddress = new Uri("http://api.example/api/")
                };
                //HTTP GET
                HttpResponseMessage response = client.GetAsync("NowPlaying/GetEVMEFENExtra").Result;
                if (response.IsSuccessStatusCode)
                {
                    // The body is compared with its quote characters included, so only that exact
                    // quoted text hides the button. Any other body, even an empty one, counts as
                    // extra content.
                    if (response.Content.ReadAsStringAsync().Result == "\"No Result Found\"")
                    {
                        OpenExtra_small.Visibility = Visibility.Hidden;
                    }
                    else if (LoadContent_Extra.Visibility != Visibility.Visible)
                    {
                        // Reached only while the extra page is closed. When it is open, show has
                        // collapsed the small button and it must stay collapsed.
                        OpenExtra_small.Visibility = Visibility.Visible;
                    }

                }
                else
                {
                    // A failed status leaves the button as it was and only logs the response.
                    log.Fatal(response);
                }
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message, ex);
            }
        }

        /// <summary>
        /// Called at construction and at the end of every show, so the small Extra button is
        /// rechecked on each page switch.
        /// </summary>
        public void CheckExtra()
        {
            try
            {
                HttpClient client = new HttpClient
                {
                    BaseAddress = new Uri("http://api.example/api/")
                };
                //HTTP GET
                HttpResponseMessage response = client.GetAsync("NowPlaying/GetEVMEFENExtra").Result;
                if (response.IsSuccessStatusCode)
                {
                    if (response.Content.ReadAsStringAsync().Result == "\"No Result Found\"")
                    {
                        OpenExtra_small.Visibility = Visibility.Hidden;
                    }
                    else if (LoadContent_Extra.Visibility != Visibility.Visible)
                    {
                        OpenExtra_small.Visibility = Visibility.Visible;
                    }

                }
                else
                {
                    log.Fatal(response);
                }
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message, ex);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            Thread.Sleep(500);
            base.OnClosed(e);
        }

        private void OpenEvmefen_Click(object sender, RoutedEventArgs e)
        {
            show("evmefen");
        }

        private void OpenStasie_Click(object sender, RoutedEventArgs e)
        {
            show("stasie2");
        }

        /// <summary>
        /// Any name other than "extra" or "stasie2", including null, shows the live page. Example:
        /// show("stasie2") makes the stasie area and its large button visible, collapses
        /// OpenStasie_Copy, then hides the live and extra areas.
        /// </summary>
        public void show(string page)
        {
            if (page == "extra")
            {
                LoadContent_Extra.Visibility = Visibility.Visible;
                OpenExtra.Visibility = Visibility.Visible;
                OpenExtra_small.Visibility = Visibility.Collapsed;
                hideEvmefen();
                hideStasie();
            }
            else if (page == "stasie2")
            {
                LoadContent_stasie.Visibility = Visibility.Visible;
                OpenStasie.Visibility = Visibility.Visible;
                OpenStasie_Copy.Visibility = Visibility.Collapsed;
                hideEvmefen();
                hideExtra();
            }
            else
            {
                LoadContent.Visibility = Visibility.Visible;
                OpenEvmefen.Visibility = Visibility.Visible;
                OpenEvmefen_Copy.Visibility = Visibility.Collapsed;
                hideStasie();
                hideExtra();
            }
            // This has to run last because hideExtra shows the small Extra button unconditionally;
            // the check hides it again when the endpoint reports no result.
            CheckExtra();
        }

        /// <summary>
        /// Each hide method collapses an area and its large button and shows the small button that
        /// reopens it.
        /// </summary>
        public void hideEvmefen()
        {
            LoadContent.Visibility = Visibility.Collapsed;
            OpenEvmefen.Visibility = Visibility.Collapsed;
            OpenEvmefen_Copy.Visibility = Visibility.Visible;
        }

        public void hideStasie()
        {
            LoadContent_stasie.Visibility = Visibility.Collapsed;
            OpenStasie.Visibility = Visibility.Collapsed;
            OpenStasie_Copy.Visibility = Visibility.Visible;
        }

        public void hideExtra()
        {
            LoadContent_Extra.Visibility = Visibility.Collapsed;
            OpenExtra.Visibility = Visibility.Collapsed;
            OpenExtra_small.Visibility = Visibility.Visible;
        }

        private void HideA_Click(object sender, RoutedEventArgs e)
        {
            // Showing the ad moves the window 290 units left and cuts the button group's right
            // margin from 305 to 10. Hiding reverses both, so two toggles return the window to its
            // starting place.
            if (LoadAd.Visibility == Visibility.Collapsed)
            {
                LoadAd.Visibility = Visibility.Visible;
                this.Left = this.Left - 290;
                btnGroup.Margin = new Thickness(0, 7, 10, 0);
            }
            else
            {
                LoadAd.Visibility = Visibility.Collapsed;
                this.Left = this.Left + 290;
                btnGroup.Margin = new Thickness(0, 7, 305, 0);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both checks make DragMove run only on a left press, because it throws unless the
            // left button is down.
            if (e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The work area excludes the taskbar, so right minus width and bottom minus height
            // place the window in the bottom-right corner of the usable desktop.
            System.Windows.Rect workingArea = SystemParameters.WorkArea;
            this.Left = (workingArea.Right) - this.Width;
            this.Top = (workingArea.Bottom) - this.Height;

            //Check for update
            hp.CheckForUpdates();
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Restoring straight to Maximized triggers neither call.
            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                hp.MinStopwatch("start");
            }
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                hp.MinStopwatch("stop");
            }
        }

        private void EvmefenExtra_Click(object sender, RoutedEventArgs e)
        {
            show("extra");
        }
    }
}
