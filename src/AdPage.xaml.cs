/*
 * Fetches a list of ads from the station API once, while the page is being constructed, and shows
 * the first one's image. A click on the image opens that ad's link. The link field is the only
 * state the constructor passes to the click handler. Any failure is logged instead of thrown, so
 * the page still opens without an ad.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using evmefen.Models;
using log4net;
using Newtonsoft.Json;

namespace evmefen
{
    /// <summary>
    /// Interaction logic for AdPage.xaml
    /// </summary>
    public partial class AdPage : Page
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Stays null unless the response holds at least one ad; the click handler relies on this
        /// to do nothing.
        /// </summary>
        private string link;

        public AdPage()
        {
            InitializeComponent();
            try
            {
                HttpClient client = new HttpClient { BaseAddress = new Uri("http://api.station.example/api/") };
                // .Result blocks the constructing thread until the response arrives.
                HttpResponseMessage response = client.GetAsync("NowPlaying/GetAds").Result;
                if (response.IsSuccessStatusCode)
                {
                    IList<Ads> ads = JsonConvert.DeserializeObject<IList<Ads>>(response.Content.ReadAsStringAsync().Result);
                    // An empty list leaves both the image and the link unset.
                    if (ads.Count > 0)
                    {
                        imgAd.Source = new BitmapImage(new Uri(ads[0].AdImg));
                        link = ads[0].Link;
                    }
                }
                else
                {
                    log.Fatal(response);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the request, the JSON parse or a malformed image URI all end
                // here.
                log.Fatal(ex.Message, ex);
            }
        }

        private void ImgAd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (link != null)
            {
                Process.Start(link);
            }
        }
    }
}
