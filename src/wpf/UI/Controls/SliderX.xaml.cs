/*
 * Lets the user pick a whole number of seconds by pressing or dragging horizontally on
 * progressBar, whose Value holds the position. A press sets m_mouseDown and captures the mouse.
 * Moves update Value while the left button is down, and the release raises ValueChanged once with
 * the rounded Seconds before clearing the flag. While the flag is set, writes to Seconds are
 * dropped so outside updates don't fight the drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ObvoTia.wpf.UI.Controls
{
    public sealed partial class SliderX : UserControl
    {
        // fields
        private double nSeconds;
        private bool m_mouseDown;

        // events
        public event ValueChangedEventHandler ValueChanged;
        public delegate void ValueChangedEventHandler(int seconds);

        // properties
        public double Maximum
        {
            get { return progressBar.Maximum; }
            set
            {
                progressBar.Maximum = value;
                if(nSeconds > progressBar.Maximum)
                {
                    nSeconds = progressBar.Maximum;
                }
            }
        }
        public int Seconds
        {
            // Convert.ToInt32 rounds to the nearest integer with ties to even: 12.5 gives 12 and
            // 13.5 gives 14.
            get { return Convert.ToInt32(progressBar.Value); }
            set
            {
                if(value < 0 || value > progressBar.Maximum)
                {
                    value = 0;
                    return;
                }

                if(value == progressBar.Value)
                {
                    return;
                }

                if(!m_mouseDown)
                {
                    progressBar.Value = value;
                }
            }
        }

        // methods
        private double SecondsFromMouse(double width)
        {
            // Maps the pointer's X across the bar to seconds: X 50 on a 200-wide bar with Maximum
            // 120 gives 0.25 * 120 = 30.
            var perc = width / progressBar.ActualWidth;
            var seconds = perc * progressBar.Maximum;
            
            return seconds;
        }

        public SliderX()
        {
            InitializeComponent();
        }

        private void SliderSeconds_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_mouseDown = true;
            e.Handled = true;
            progressBar.CaptureMouse();
            var point = e.GetPosition(progressBar);
            progressBar.Value = SecondsFromMouse(point.X);
        }

        private void SliderSeconds_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Raised before m_mouseDown is cleared, so a handler that sets Seconds in response
            // leaves the bar unchanged.
            if(ValueChanged != null)
            {
                ValueChanged(Seconds);
            }
            m_mouseDown = false;
            progressBar.ReleaseMouseCapture();
        }

        private void SliderSeconds_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var point = e.GetPosition(progressBar);
                progressBar.Value = SecondsFromMouse(point.X);
            }
        }
    }
}
