/*
 * Prompts the user to install a newer version. The important flag given to the constructor sets
 * the wording and decides whether cancelling closes only this window or ends the whole process.
 * Pressing update deletes any earlier download, fetches the MSI into the local Temp folder
 * asynchronously while pbDown shows progress, then starts the installer and exits the application.
 */
using System;
using System.IO;
using System.Net;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace evmefen
{
    /// <summary>
    /// Interaction logic for Update.xaml
    /// </summary>
    public partial class Update : Window
    {
        private Uri uri = new Uri("https://downloads.example/DesktopApp/player_setup.msi");
        /// <summary>
        /// The same path under local application data is reused on every run, which is why the
        /// click handler deletes it before downloading.
        /// </summary>
        private string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp/Evmefen_setup.msi");
        private bool isimportant;
        public Update(bool important)
        {
            this.isimportant = important;
            InitializeComponent();
            SetBackgroundImage();
            if (important)
            {
                txbheading.Text = "UPDATE REQUIRDE ON EVMEFEN LISTEN LIVE PLAYER";
                btnCancel.Content = "CLOSE";
            }
            else
            {
                txbheading.Text = "UPDATE AVAILABLE ON EVMEFEN LISTEN LIVE PLAYER";
                btnCancel.Content = "CANCEL";
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            pbDown.Visibility = Visibility.Visible;
            txbheading.Text = "UPDATING EVMEFEN LISTEN LIVE PLAYER";
            try
            {
                // File.Delete does nothing when the file is missing, so a first download does not
                // fail here.
                File.Delete(filename);
                WebClient wc = new WebClient();
                wc.DownloadFileAsync(uri, filename);
                wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                wc.DownloadFileCompleted += wc_DownloadFileCompleted;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            pbDown.Value = e.ProgressPercentage;
        }

        void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // Starting the .msi path hands it to its associated installer, and the process
                // then exits at once with code 0.
                Process.Start(filename);
                Environment.Exit(0);
            }
            else
            {
                // On a failed download the error text is shown and the window stays open, so the
                // user can try again.
                MessageBox.Show(e.Error.Message);
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // When the update is required, cancelling ends the whole process, so the current
            // version cannot keep running.
            if (isimportant)
            {
                Environment.Exit(0);
            }
            else
            {
                this.Close();
            }
        }

        private void SetBackgroundImage()
        {
            // Only in October is the background replaced with the packed Pinktober image; in other
            // months the XAML background stays.
            if (DateTime.Now.Month == 10)
            {
                ImageBrush myBrush = new ImageBrush();
                myBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Img/Pinktober-update-back-drop.png", UriKind.Absolute));
                MainGrid.Background = myBrush;
            }
        }
    }
}
