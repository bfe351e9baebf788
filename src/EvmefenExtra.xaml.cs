/*
 * Shows now-playing details for one stream and lets the user play it while timing how long it
 * plays. A server endpoint is fetched when the page is built, each time it becomes visible, and
 * every 60 seconds while it stays visible. Each fetch takes the third element of the returned JSON
 * array, fills the heading, subheading and image, and keeps its stream URL. The play button starts
 * and stops playback on that URL. When the page is hidden, playback stops and the elapsed play
 * time goes to a background worker that calls hp.CloseApp.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Unosquare.FFME;

namespace evmefen
{
    public partial class EvmefenExtra : System.Windows.Controls.Page
    {
        /// <summary>
        /// Set only on the first play after the page last became visible, then passed to CloseApp.
        /// </summary>
        private DateTime starttime;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Helper hp = new Helper();
        /// <summary>
        /// True until the first play after the page becomes visible; that play clears it so
        /// starttime keeps its first value.
        /// </summary>
        private bool SAVEDATE = true;
        /// <summary>
        /// Runs only while playing, so Elapsed adds up playing time across stop and play, until it
        /// is reset when the page is shown again.
        /// </summary>
        public Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Stream URL from the last successful fetch; when it is null the play button is disabled.
        /// </summary>
        private string url;
        /// <summary>
        /// Gates the timer refresh. It starts false, so ticks do nothing until the page has become
        /// visible.
        /// </summary>
        private bool run;

        readonly BackgroundWorker worker = new BackgroundWorker();

        public EvmefenExtra()
        {
            InitializeComponent();

            log4net.Config.XmlConfigurator.Configure();

            // Fetches once here so the labels are filled before the page first loads.
            GetDataGet();
            Loaded += Page_Loaded;
        }

        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += GetDataGet;
            // DispatcherTimer ticks on the UI thread, so GetDataGet can set controls directly.
            dispatcherTimer.Interval = TimeSpan.FromSeconds(60);
            dispatcherTimer.Start();
            // The worker gets its DoWork handler here, so it does nothing useful before the page
            // has loaded.
            worker.DoWork += worker_DoWork;
        }

        /// <summary>
        /// Timer handler: the same fetch as the parameterless overload, but skipped while run is
        /// false and preceded by hp.CheckInternet.
        /// </summary>
        private void GetDataGet(object sender, EventArgs e)
        {
            if (run)
            {
                hp.CheckInternet();
                try
                {
                    HttpClient client = new HttpClient();

                    client.BaseAddress = new Uri("http://api.radio-station.example/api/");

                    // .Result blocks the calling UI thread until the response arrives.
                    HttpResponseMessage response = client.GetAsync("NowPlaying/Get").Result;

                    if (response.IsSuccessStatusCode)
                    {
                        var content = response.Content.ReadAsStringAsync().Result;
                        // Parsed as dynamic; if the array has fewer than three elements, indexing
                        // [2] throws, and the catch below logs it.
                        dynamic results = JsonConvert.DeserializeObject(content);

                        SetBackgroundImage();

                        lbHeading.Text = results[2].Heading;
                        lbSub.Text = results[2].Subheading;

                        if (results[2].ImageUrl != null)
                            imgURL.Source = new BitmapImage(new Uri(results[2].ImageUrl + "?w=260&h=260"));
                        url = results[2].StreamUrl;

                        // Keeps BtnPlay_Click from building a Uri out of a null URL.
                        if (url == null)
                        {

                            BtnPlay.IsEnabled = false;
                        }
                        else
                        {
                            BtnPlay.IsEnabled = true;
                        }


                    }
                    else
                    {
                        // On a non-success status the page keeps the values from the previous
                        // fetch.
                        log.Fatal(response);
                    }

                }
                catch (Exception ex)
                {

                    log.Fatal(ex.Message, ex);
                }
            }
        }
        /// <summary>
        /// Ungated fetch, used by the constructor and each time the page becomes visible.
        /// </summary>
        private void GetDataGet()
        {
            try
            {
                HttpClient client = new HttpClient();

                client.BaseAddress = new Uri("http://api.radio-station.example/api/");

                HttpResponseMessage response = client.GetAsync("NowPlaying/Get").Result;

                if (response.IsSuccessStatusCode)
                {
                    var content = response.Content.ReadAsStringAsync().Result;
                    dynamic results = JsonConvert.DeserializeObject(content);

                    SetBackgroundImage();

                    lbHeading.Text = results[2].Heading;
                    lbSub.Text = results[2].Subheading;

                    if (results[2].ImageUrl != null)
                        imgURL.Source = new BitmapImage(new Uri(results[2].ImageUrl + "?w=260&h=260"));
                    url = results[2].StreamUrl;

                    if (url == null)
                    {

                        BtnPlay.IsEnabled = false;
                    }
                    else
                    {
                        BtnPlay.IsEnabled = true;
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

        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The one button toggles: it starts playback when nothing is playing and stops it
                // otherwise.
                if (Media.IsPlaying == false)
                {
                    if (SAVEDATE)
                    {
                        starttime = DateTime.Now;
                    }
                    SAVEDATE = false;
                    stopwatch.Start();
                    hp.DoTime(true);

                    Media.Source = new Uri(url);

                    BtnPlay.Content = FindResource("Stop");
                    lbLog.Items.Add("Sound started");
                }
                else
                {
                    // Pausing the stopwatch here means only time spent playing is counted.
                    stopwatch.Stop();
                    Media.Stop();
                    BtnPlay.Content = FindResource("Play");
                }
            }
            catch (Exception ex)
            {

                log.Fatal(ex.Message, ex);
            }

        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Divides the slider value by 100, so 50 becomes a volume of 0.5.
            Media.Volume = e.NewValue / 100;
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                // RunWorkerAsync throws if the worker is still running, so a second hide during a
                // run is skipped.
                if (!worker.IsBusy)
                {
                    // Elapsed seconds are read at the moment of hiding and passed as the worker's
                    // argument.
                    worker.RunWorkerAsync(stopwatch.Elapsed.TotalSeconds);
                }
                Media.Stop();
                BtnPlay.Content = FindResource("Play");
                // Stops the timer refresh while the page is hidden.
                run = false;
            }
            else
            {
                GetDataGet();

                SAVEDATE = true;
                // Resets the stopwatch and sets SAVEDATE, so the next visit times its own playback
                // and takes a new starttime.
                stopwatch.Reset();
                run = true;

            }

        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Zero seconds means nothing played since the page was shown, so CloseApp is not
            // called.
            if ((double)e.Argument > 0)
            {
                hp.CloseApp((double)e.Argument, "EVMEFEN Extra", starttime);
            }

        }
        private void SetBackgroundImage()
        {
            DateTime today = System.DateTime.Now;
            // Only in October is the backdrop changed. In other months the background is not
            // touched, so an October image already set stays.
            if (today.Month == 10)
            {
                ImageBrush ib = new ImageBrush
                {
                    ImageSource = new BitmapImage(new Uri("pack://application:,,,/Img/Pinktober-back-drop.png", UriKind.Absolute))
                };

                MainGrid.Background = ib;
            }
        }


    }
}
