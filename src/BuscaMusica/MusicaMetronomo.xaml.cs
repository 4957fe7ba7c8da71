/*
 * A metronome page: two sliders set the beats per minute and the beats per bar, and the play
 * button toggles a System.Threading.Timer that ticks every 60000 / bpm milliseconds. Each tick
 * plays a click through the platform audio service, advances a beat counter and accents the last
 * beat of the bar. The label for each tick is posted to the main thread. Stop disarms the timer
 * and resets the counter, and it is called before every Start. The back button stops the
 * metronome, and so does leaving the page unless the page was built with tabMain true.
 */
using Repertorio.AudioPlayer;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;

namespace Repertorio.BuscaMusica {
    [XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MusicaMetronomo
    {
        IAudioPlayerService _audioPlayer;
        /// <summary>
        /// True while the button shows STOP. The button handler flips it, and while it is true a
        /// BPM change restarts the timer.
        /// </summary>
        bool _play = false;
        bool _audioPlaying = false;
        System.Threading.Timer _timer;
        /// <summary>
        /// Position within the bar. It is written by TimerCallback on the timer thread and reset by
        /// Stop on the UI thread.
        /// </summary>
        int noCompassTimer = 0;
        /// <summary>
        /// When true, OnDisappearing leaves the metronome running.
        /// </summary>
        bool tabMain = false; 

        
        /// <summary>
        /// These defaults match the initial slider values. From then on the slider ValueChanged
        /// handlers keep them in sync.
        /// </summary>
        int compass = 4;
        int bpm = 120;

        public MusicaMetronomo ()
		{
            
			InitializeComponent();

            /*Admob******************************************************************************/
            if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.metronomoAndroid;
                
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                adMobView.AdUnitId = AdMobView.admobIOS;
            }

            /*******************************************************************************/


            _SliderBPM.Value = 120;
            // _play is still false here, so any ValueChanged events these assignments raise only
            // update labels and fields and never reach _timer, which is created below.
            _SliderCompasso.Value = 4;

            _audioPlayer = DependencyService.Get<IAudioPlayerService>();
            _audioPlayer.OnFinishedPlaying = () => { _audioPlaying = false; };

            // The callback-only constructor leaves the timer disarmed until Start calls Change.
            _timer = new System.Threading.Timer(TimerCallback);
        }

        /// <summary>
        /// Same setup as the default constructor, except for the Android ad unit and storing
        /// tabMain.
        /// </summary>
        public MusicaMetronomo(bool tabMain)
        {

            InitializeComponent();

            /*Admob******************************************************************************/
            if (Device.RuntimePlatform == "Android")
            {
                adMobView.AdUnitId = AdMobView.buscarMusicaAndroid;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                adMobView.AdUnitId = AdMobView.admobIOS;
            }

            /*******************************************************************************/

            _SliderBPM.Value = 120;
            _SliderCompasso.Value = 4;

            _audioPlayer = DependencyService.Get<IAudioPlayerService>();
            _audioPlayer.OnFinishedPlaying = () => { _audioPlaying = false; };

            _timer = new System.Threading.Timer(TimerCallback);

            this.tabMain = tabMain;
        }


        void BtnPlayMetronome_Clicked(object sender, EventArgs e)
        {
            if (_play == false)
            {
                // A bpm of 0 would divide by zero in Start, so the timer is never armed in that
                // case.
                if (compass < 2 || bpm == 0)
                {
                    DependencyService.Get<IToast>().Show("O Compasso não pode ser zero!");
                    Stop();
                    return;
                }
                else
                {
                    _play = true;
                    btnPlayMetronome.Text = "STOP";
                    btnPlayMetronome.BackgroundColor = Color.FromHex("#D93E3E");

                    // Stop runs first so that the counter and label reset and the bar begins at
                    // beat 1.
                    Stop();

                    Start();

                }
               
                
            }
            else
            {
                _play = false;
                btnPlayMetronome.Text = "PLAY";
                btnPlayMetronome.BackgroundColor = Color.Purple;

                Stop();             
                
            }
        }

        public void Start()
        {
            // The division is integer division. For example, 120 bpm gives 500 ms, and 7 bpm gives
            // 8571 ms with the remainder dropped. A due time of zero makes the first beat sound at
            // once.
            TimeSpan timerIntervall = TimeSpan.FromMilliseconds((60000 / bpm));
            _timer.Change(TimeSpan.Zero, timerIntervall);

        }

        public void Stop()
        {
            // Passing Infinite for both due time and period disables the timer without disposing it,
            // so Start can re-arm the same instance.
            _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            lblCompasso.Text = "0";
            noCompassTimer = 0;
        }

        /// <summary>
        /// TimerCallback runs on a thread-pool thread, so the label change is posted to the main
        /// thread. The accented beat shows in purple and the other beats in white.
        /// </summary>
        async void MudarLabel(int compasso, bool ultimo)
        {
            try
            {
                 Device.BeginInvokeOnMainThread(()=>{

                     if (ultimo)
                     {
                         lblCompasso.TextColor = Color.Purple;
                         lblCompasso.Text = compasso.ToString();
                     }
                     else
                     {
                         lblCompasso.Text = compasso.ToString();
                         lblCompasso.TextColor = Color.White;
                     }
                });
                  
               
                
               
                
            }
            catch (Exception ex)
            {
                
                Console.WriteLine(ex.Message);
                
            }

            
            
            
        }


        private void TimerCallback(object state)
        {
            try
            {
                // The counter runs from 1 to compass - 1 on normal beats. When it reaches compass
                // - 1 (or has passed it, after the bar was shortened), the next tick plays the
                // accented sound, shows the bar length and resets to 0. With compass 4 the labels
                // read 1, 2, 3, 4.
                if (noCompassTimer >= (compass - 1))
                {
                    _audioPlaying = true;
                    _audioPlayer.Play("compasso.wav");
                    noCompassTimer = 0;
                    MudarLabel(compass, true);
                }
                else
                {
                    _audioPlaying = true;
                    _audioPlayer.Play("bpm.wav");
                    noCompassTimer++;
                    MudarLabel(noCompassTimer, false);
                }
            }
            catch (Exception ex)
            {
                
                Console.WriteLine(ex.Message);
            }


        }

        void _SliderBPM_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            txtBPM.Text = string.Format("BPM: {0}", Convert.ToInt32(e.NewValue));
            // Stop then Start re-arms the timer with the new period, which also restarts the bar
            // from beat 1.
            bpm = Convert.ToInt32(e.NewValue);

            if (_play == true)
            {
                Stop();

                Start();
            }
        }

        void _SliderCompasso_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            txtCompasso.Text = string.Format("Compasso: {0}", Convert.ToInt32(e.NewValue));
            // This does not restart the timer. The new bar length takes effect at the callback's
            // next comparison, so a longer bar simply keeps counting.
            compass = Convert.ToInt32(e.NewValue);
        }

        protected override bool OnBackButtonPressed()
        {
            Stop();

            ( (MasterMenu)((MasterDPage)Application.Current.MainPage).Master).LV1.SelectedItem = 0;
            return true;
        }

        protected override void OnDisappearing()
        {
            // Hosted as a tab, the page keeps ticking when another tab is shown.
            if (tabMain == false)
            {
                Stop();
            }
            base.OnDisappearing();
        }

    }
}
