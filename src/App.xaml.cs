/*
 * Loads FFmpeg for the FFME media element from a Bin folder beside the executable, and configures
 * log4net from XML before anything is logged.
 */
using System;
using System.Reflection;
using System.Windows;
using log4net;
using log4net.Config;

namespace evmefen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public App()
        {
            try
            {
                // Use FFMPEG BINARIES PATH
                Unosquare.FFME.MediaElement.FFmpegDirectory = AppDomain.CurrentDomain.BaseDirectory + "Bin";
                Unosquare.FFME.MediaElement.LoadFFmpeg();
            }
            catch (Exception ex)
            {
                // The constructor runs before OnStartup, so log4net is configured here first;
                // otherwise this fatal entry would be written with no configuration.
                XmlConfigurator.Configure();
                Log.Fatal(ex.Message, ex);
            }
            
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            XmlConfigurator.Configure();
            base.OnStartup(e);
        }
    }
}
