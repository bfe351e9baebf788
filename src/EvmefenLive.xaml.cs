/*
 * A WPF page polls a now-playing endpoint, fills its labels and images from the first entry of the
 * returned JSON array, and plays that entry's stream URL in a media element. The constructor
 * fetches once, and after loading a timer refetches every 50 seconds while the page is visible.
 * Play and stop accumulate listening time in a stopwatch. When the page is hidden, the elapsed
 * seconds and the first start time go through a background worker to the helper. Showing the page
 * again resets the timing, so each visible period is measured on its own.
 */
using log4net;
using Newtonsoft.Json;
using evmefen.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace evmefen
{
    /// <summary>
    /// Interaction logic for EvmefenLive.xaml
    /// </summary>
    public partial class EvmefenLive : System.Windows.Controls.Page
    {
        Helper hp = new Helper();
        DateTime starttime;
        string url;
        /// <summary>
        /// run gates the timer refresh; it is cleared when the page is hidden and set again when
        /// shown. SAVEDATE lets starttime record only the first play of each visible period.
        /// </summary>
        bool run = true, SAVEDATE = true;
        /// <summary>
        /// Stop pauses without clearing, so elapsed time adds up across play/stop pairs; only
        /// Page_IsVisibleChanged resets it.
        /// </summary>
        public Stopwatch stopwatch = new Stopwatch();
        readonly System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
        public EvmefenLive()
        {
            InitializeComponent();
            log4net.Config.XmlConfigurator.Configure();
            // The first fetch happens before Loaded, so the labels are filled before the timer
            // exists.
            GetDataGet();
            Loaded += Page_Loaded;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            DispatcherTimer dtClockTime = new DispatcherTimer();
            dtClockTime.Interval = TimeSpan.FromSeconds(50);
            dtClockTime.Tick += GetDataGet;
            dtClockTime.Start();
            // The worker is started only from Page_IsVisibleChanged, which hands it the stopwatch
            // seconds.
            worker.DoWork += (worker_DoWork);
        }

        /// <summary>
        /// Timer-tick overload: it reads the JSON dynamically and does nothing while run is false.
        /// Only element 0 is used, so an empty array throws and the catch logs it.
        /// </summary>
        void GetDataGet(object sender, EventArgs e)
        {
            if (run)
            {
                hp.CheckInternet();
                try
                {
                    using (var client = new HttpClient())
                    {
                        client.BaseAddress = new Uri("http://api.station.example/api/");
                        // The request is awaited synchronously on the dispatcher thread, so the
                        // control updates below can touch UI elements directly.
                        HttpResponseMessage response = client.GetAsync("NowPlaying/Get").Result;
                        if (response.IsSuccessStatusCode)
                        {
                            dynamic stuff = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                            SetBackgroundImage();
                            lbShow.Content = stuff[0].Show;
                            lbPresenter.Text = "With " + stuff[0].Presenter;
                            lbShow.Visibility = Visibility.Visible;
                            lbPresenter.Visibility = Visibility.Visible;
                            NowPlaying_Copy.Visibility = Visibility.Visible;
                            lbSub.Visibility = Visibility.Visible;
                            lbHeading.Visibility = Visibility.Visible;
                            elipseWhite.Visibility = Visibility.Visible;
                            elipseImg.Visibility = Visibility.Visible;
                            showImg.ImageSource = new BitmapImage(new Uri(stuff[0].ShowImage + "?w=100&h=85&mode=crop"));
                            lbHeading.Text = stuff[0].Heading;
                            lbSub.Text = stuff[0].Subheading;
                            if (stuff[0].ImageUrl == null)
                            {
                                imgURL.Source = new BitmapImage(new Uri("https://www.station.example/img/listenlive/default.jpg"));
                                lbHeading.Text = stuff[0].Show;
                                lbSub.Text = stuff[0].Presenter;
                            }
                            else
                            {
                                imgURL.Source = new BitmapImage(new Uri(stuff[0].ImageUrl + "?w=260&h=260"));
                            }
                            // If no stream is given, the play button is disabled. If the request
                            // fails, url and the button keep their last values.
                            url = stuff[0].StreamUrl;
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
                }
                catch (Exception ex)
                {
                    log.Fatal(ex.Message, ex);
                }
            }
        }
        /// <summary>
        /// Typed overload used by the constructor and on becoming visible again. Unlike the tick
        /// handler, it skips the run check and hp.CheckInternet.
        /// </summary>
        void GetDataGet()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri("http://api.station.example/api/");
                    HttpResponseMessage response = client.GetAsync("NowPlaying/Get").Result;
                    if (response.IsSuccessStatusCode)
                    {
                        IList<NowPlaying> dataObjects = JsonConvert.DeserializeObject<IList<NowPlaying>>(response.Content.ReadAsStringAsync().Result);
                        SetBackgroundImage();
                        lbShow.Content = dataObjects[0].Show;
                        lbPresenter.Text = "With " + dataObjects[0].Presenter;
                        lbShow.Visibility = Visibility.Visible;
                        lbPresenter.Visibility = Visibility.Visible;
                        NowPlaying_Copy.Visibility = Visibility.Visible;
                        lbSub.Visibility = Visibility.Visible;
                        lbHeading.Visibility = Visibility.Visible;
                        elipseWhite.Visibility = Visibility.Visible;
                        elipseImg.Visibility = Visibility.Visible;
                        // A null ShowImage turns this into a bare query string such as
                        // "?w=100&h=85&mode=crop". The Uri constructor rejects it, and the catch
                        // logs that, so the fields set after this line keep their previous values.
                        showImg.ImageSource = new BitmapImage(new Uri(dataObjects[0].ShowImage + "?w=100&h=85&mode=crop"));
                        lbHeading.Text = dataObjects[0].Heading;
                        lbSub.Text = dataObjects[0].Subheading;
                        // Without an ImageUrl, the default picture is shown and the heading and
                        // subheading just set are replaced by show and presenter.
                        if (dataObjects[0].ImageUrl == null)
                        {
                            imgURL.Source = new BitmapImage(new Uri("https://www.station.example/img/listenlive/default.jpg"));
                            lbHeading.Text = dataObjects[0].Show;
                            lbSub.Text = dataObjects[0].Presenter;
                        }
                        else
                        {
                            imgURL.Source = new BitmapImage(new Uri(dataObjects[0].ImageUrl + "?w=260&h=260"));
                        }
                        url = dataObjects[0].StreamUrl;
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
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message, ex);
            }
        }

        /// <summary>
        /// Toggles on Media.IsPlaying. Play sets the source and starts timing, stop pauses the
        /// stopwatch, and any exception is only logged.
        /// </summary>
        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Media.IsPlaying)
                {
                    // The media key reaches here with the button disabled, so a missing url
                    // throws before any listening time is counted.
                    Media.Source = new Uri(url);
                    if (SAVEDATE)
                    {
                        starttime = DateTime.Now;
                    }
                    // Cleared after the first play, so a stop and replay in the same visible
                    // period keeps the original start time.
                    SAVEDATE = false;
                    stopwatch.Start();
                    hp.DoTime(true);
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
            try
            {
                // The slider value is scaled down by 100, so 50 becomes a volume of 0.5.
                Media.Volume = e.NewValue / 100;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
        }

        private void Page_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the page is hidden, the elapsed seconds are captured now and sent to the
            // worker. If a previous run is still busy it is skipped, because RunWorkerAsync throws
            // on a busy worker. Clearing run stops the timer ticks from refreshing.
            if ((bool)e.NewValue == false)
            {
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync(stopwatch.Elapsed.TotalSeconds);
                }
                Media.Stop();
                BtnPlay.Content = this.FindResource("Play");
                run = false;
            }
            else
            {
                // Ticks were skipped while hidden, so the data is refreshed at once. The stopwatch
                // and SAVEDATE are then reset to start a new period.
                if (run == false)
                {
                    GetDataGet();
                }
                SAVEDATE = true;
                stopwatch.Reset();
                run = true;
            }

        }

        public void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The argument is the double boxed by RunWorkerAsync. Zero means nothing was played in
            // that period, so the helper is not called. This runs on a worker thread.
            double timebetween = (double)e.Argument;
            if(timebetween> 0)
            {
                hp.CloseApp(timebetween, "EVMEFEN", starttime);
            }
        }

        private void Page_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.MediaPlayPause)
            {
                // The key event args serve as the RoutedEventArgs for the click handler, which
                // ignores them.
                BtnPlay_Click(sender, e);
            }
        }

        private void SetBackgroundImage()
        {
            // Only in October is the background replaced; in other months it stays as the XAML
            // sets it, and nothing here switches it back.
            if (DateTime.Now.Month == 10)
            {
                var imageBrush = new ImageBrush();
                imageBrush.ImageSource = new BitmapImage(new Uri(@"pack://application:,,,/Img/Pinktober-back-drop.png", UriKind.Absolute));
                MainGrid.Background = imageBrush;
            }
        }
        /// <summary>
        /// A single static logger named after the declaring type serves every handler's catch
        /// block.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
