/*
 * Runs the player's side tasks: a network warning, an update check, timing logs and a
 * listening-session report sent to the station API. Each API method creates its own HttpClient,
 * blocks on .Result, and logs failures at Fatal level rather than throwing. The only instance
 * state is the stopwatch, so MinStopwatch("start") and MinStopwatch("stop") must be called on the
 * same Helper for the logged duration to be meaningful.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Windows;
using log4net;
using Newtonsoft.Json;

namespace evmefen
{
    public class Helper
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Times a single minimized interval. Restart clears the previous one, so intervals never
        /// add up.
        /// </summary>
        private readonly Stopwatch minimized = new Stopwatch();

        public void CheckInternet()
        {
            // This only reports whether some network interface is up, not whether the API can be
            // reached. It warns but does not stop the caller.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                log.Fatal("NO INTERNET CONNECTION");
                MessageBox.Show("NO INTERNET CONNECTION");
            }
        }

        public void CheckForUpdates()
        {
            try
            {
                HttpClient client = new HttpClient { BaseAddress = new Uri("http://api.station.example/api/") };
                HttpResponseMessage response = client.GetAsync("NowPlaying/GetVersion").Result;
                if (response.IsSuccessStatusCode)
                {
                    // The response is read through its Version and Important properties. If either
                    // is missing or malformed, the exception is caught below.
                    dynamic version = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                    if (new Version((string)version.Version) > Assembly.GetExecutingAssembly().GetName().Version)
                    {
                        // ShowDialog blocks until the update window closes. The Important flag is
                        // passed into that window.
                        new Update((bool)version.Important).ShowDialog();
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

        /// <summary>
        /// Strings other than "start" and "stop" are ignored. A "stop" with no earlier "start" logs
        /// 0 seconds.
        /// </summary>
        public void MinStopwatch(string state)
        {
            if (state == "start")
            {
                minimized.Restart();
            }
            else if (state == "stop")
            {
                minimized.Stop();
                log.Info("Minimized for " + minimized.Elapsed.TotalSeconds + " seconds");
            }
        }

        /// <summary>
        /// Passing false logs nothing.
        /// </summary>
        public void DoTime(bool start)
        {
            if (start)
            {
                log.Info("Listening started at " + DateTime.Now);
            }
        }

        public void CloseApp(double seconds, string station, DateTime starttime)
        {
            try
            {
                HttpClient client = new HttpClient { BaseAddress = new Uri("http://api.station.example/api/") };
                string json = JsonConvert.SerializeObject(new { Station = station, Seconds = seconds, StartTime = starttime });
                // The body is a JSON object with Station, Seconds and StartTime, as the tests
                // check. A failing status is logged once and never retried.
                HttpResponseMessage response = client.PostAsync("NowPlaying/PostListeningTime", new StringContent(json, Encoding.UTF8, "application/json")).Result;
                if (!response.IsSuccessStatusCode)
                {
                    log.Fatal(response);
                }
            }
            catch (Exception ex)
            {
                log.Fatal(ex.Message, ex);
            }
        }
    }
}
