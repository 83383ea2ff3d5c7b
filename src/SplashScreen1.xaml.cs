/*
 * Shows a splash window for about nine seconds. A Windows Forms timer ticks every 3000 ms, and on
 * its third tick the timer is stopped and disposed, the main canvas is collapsed and the window is
 * minimized. A ball animation runs only on a random one-in-seven chance, and the first tick pauses
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AppV_Manage
{
    public partial class SplashScreen1 : Window
    {
        System.Windows.Forms.Timer ntime;
        private Storyboard BallAnimate;
        private int count;
        public SplashScreen1()
        {
            InitializeComponent();
            ntime = new System.Windows.Forms.Timer();
            ntime.Interval = 3000;
            ntime.Tick += new EventHandler(TimerEventProcessor);
            ntime.Start();
            Random r = new Random(DateTime.Now.Millisecond);
            // Next(7) yields 0 to 6, so only n == 0, one draw in seven, hides the far-right ball
            // and starts the storyboard.
            int n = r.Next(7);
            if (n==0)
            {
                BallsFarRightEllipse.Visibility = Visibility.Hidden;
                BallAnimate = (Storyboard)this.FindResource("BallsStoryboard");
                BallAnimate.Begin();
            }
        }

        private void TimerEventProcessor(Object myObject,
                                            EventArgs myEventArgs)
        {
            if (BallAnimate!=null && count==0)
                BallAnimate.Pause();
            count++;
            if (count > 2)
            {
                ntime.Stop();
                MainCanvas.Visibility = Visibility.Collapsed;
                ntime.Dispose();
                WindowState = WindowState.Minimized;
            }
        }
    }
}
