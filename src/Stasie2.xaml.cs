/*
 * A page for a single station that shows what is now playing and plays its stream. The now-playing
 * JSON is fetched when the page is built, when it becomes visible, and on every 60-second timer
 * tick while the flag run is set. The second array element fills the heading, subheading and cover
 * image, and supplies the stream URL that enables or disables the play button. Play and stop add
 * to a stopwatch and record a start time once per visible session. When the page is hidden,
 * playback stops and the elapsed seconds go to a background worker that passes them to
 * hp.CloseApp.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using System.Windows;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace evmefen
{
    public partial class Stasie2 : Page
    {
        /// <summary>
        /// Logger named after the declaring type, found through reflection.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        Helper hp = new Helper();
        /// <summary>
        /// True means the next play records starttime; it is cleared on the first play and set
        /// again only when the page is shown, so later plays keep the session's first start time.
        /// </summary>
        private bool SAVEDATE = true;
        DateTime starttime;

        /// <summary>
        /// Adds up listening time over every play/stop cycle in one visible session, because Stop
        /// pauses it and only Reset clears it.
        /// </summary>
        public Stopwatch stopwatch = new Stopwatch();
        private readonly BackgroundWorker worker = new BackgroundWorker();

        string url;
        /// <summary>
        /// Gates the timer-driven fetch; it stays false until the page first becomes visible, so
        /// earlier ticks do nothing.
        /// </summary>
        bool run;

        public Stasie2()
        {
            InitializeComponent();

            // log4net is configured before the first fetch, so that fetch's failures can be
            // logged.
            log4net.Config.XmlConfigurator.Configure();

            GetDataGet();

            Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e) //timer start when page is loaded
        {
            // The timer runs for the page's lifetime; a hidden page skips ticks through run rather
            // than stopping the timer.
            DispatcherTimer dataTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(60) };
            dataTimer.Tick += GetDataGet;
            dataTimer.Start();
            worker.DoWork += worker_DoWork;
        }

        void GetDataGet(object sender, EventArgs e)
        {
            if (run == true)
            {
                hp.CheckInternet();
                try
                {
                    HttpClient client = new HttpClient { BaseAddress = new Uri("http://api.station.example/api/") };
                    HttpResponseMessage response = client.GetAsync("NowPlaying/Get").Result; // Blocking call!
                    if (response.IsSuccessStatusCode)
                    {
                        // The response is read as a JSON array; index 1 is the element this page
                        // shows, and missing fields come through dynamic as null.
                        dynamic dataObjects = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                        SetBackgroundImage();
                        lbHeading.Text = dataObjects[1].Heading;
                        lbSub.Text = dataObjects[1].Subheading;
                        if (dataObjects[1].ImageUrl != null)
                        {
                            // Width and height query parameters are added to the image address;
                            // with no ImageUrl the previous image stays in place.
                            imgURL.Source = new BitmapImage(new Uri(dataObjects[1].ImageUrl + "?w=260&h=260"));
                        }

                        url = dataObjects[1].StreamUrl;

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
                        // On a non-success status the response object is logged and the UI keeps
                        // its previous values.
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
        /// Same fetch as the timer handler but without the run check, so construction and
        /// re-showing the page always refresh.
        /// </summary>
        void GetDataGet()
        {
            try
            {
                HttpClient client = new HttpClient { BaseAddress = new Uri("http://api.station.example/api/") };
                HttpResponseMessage response = client.GetAsync("NowPlaying/Get").Result; // Blocking call!
                if (response.IsSuccessStatusCode)
                {
                    dynamic dataObjects = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                    SetBackgroundImage();
                    lbHeading.Text = dataObjects[1].Heading;
                    lbSub.Text = dataObjects[1].Subheading;
                    if (dataObjects[1].ImageUrl != null)
                    {
                        imgURL.Source = new BitmapImage(new Uri(dataObjects[1].ImageUrl + "?w=260&h=260"));
                    }

                    url = dataObjects[1].StreamUrl;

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
                // Starting sets Media.Source to the fetched stream URL; stopping pauses the
                // stopwatch without resetting it.
                if (Media.IsPlaying == false)
                {
                    if (SAVEDATE == true)
                    {
                        starttime = DateTime.Now;
                    }
                    SAVEDATE = false;
                    stopwatch.Start();
                    hp.DoTime(true);

                    Media.Source = new Uri(url);

                    BtnPlay.Content = this.FindResource("Stop");
                    lbLog.Items.Add("Sound started");

                }
                else
                {
                    stopwatch.Stop();

                    Media.Stop();

                    BtnPlay.Content = this.FindResource("Play");

                }
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message, ex);
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is scaled down by 100, so 50 gives 0.5; WPF volume runs from 0 to
            // 1.
            Media.Volume = e.NewValue / 100;
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                // Listening time is reported when the page is hidden, on a background thread. It is
                // read here, as showing the page again resets the stopwatch.
                if (!worker.IsBusy)
                {
                    // RunWorkerAsync throws if the worker is busy, so while a previous report is
                    // still running this one is skipped, not queued.
                    worker.RunWorkerAsync(stopwatch.Elapsed.TotalSeconds);
                }
                Media.Stop();
                BtnPlay.Content = this.FindResource("Play");
                run = false;
            }
            else if ((bool)e.NewValue == true)
            {
                GetDataGet();
                SAVEDATE = true;
                stopwatch.Reset();
                run = true;
            }
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            if ((double)e.Argument > 0)
            {
                // Runs on a worker thread; a total of zero (never played this session) sends
                // nothing.
                hp.CloseApp((double)e.Argument, "Stasie 2", starttime);
            }
        }

        void SetBackgroundImage()
        {
            // Outside October the background is left unchanged rather than reset.
            if (DateTime.Now.Month == 10) // October is Pink October
            {
                ImageBrush myBrush = new ImageBrush
                {
                    ImageSource =
                        new BitmapImage
                            (new Uri(@"pack://application:,,,/Img/Pinktober-back-drop.png", UriKind.Absolute))
                };
                MainGrid.Background = myBrush;
            }
        }
    }
}
