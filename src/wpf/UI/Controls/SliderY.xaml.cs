/*
 * The vertical counterpart of SliderX: pressing or dragging on progressBar sets its Value from the
 * pointer's height, with the bottom edge as zero and the top as Maximum. A press sets m_mouseDown
 * and captures the mouse. Moves update Value while the left button is held, and the release raises
 * ValueChanged with the rounded Seconds and then clears the flag. Writes to Seconds are dropped
 * during a drag and when they fall outside 0 to Maximum.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace ObvoTia.wpf.UI.Controls
{
    public sealed partial class SliderY : UserControl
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
            get { return Convert.ToInt32(progressBar.Value); }
            set
            {
                if(value < 0 || value > progressBar.Maximum)
                {
                    value = 0;
                    return;
                }

                if (value == progressBar.Value)
                {
                    return;
                }

                // Skipped while dragging so an outside update doesn't pull the bar away from the
                // pointer.
                if (!m_mouseDown)
                {
                    progressBar.Value = value;
                }
            }
        }

        // methods
        private double SecondsFromMouse(double height)
        {
            // Y grows downward, so the distance is taken from the bottom: Y 150 on a 200-high bar
            // with Maximum 120 gives (200 - 150) / 200 * 120 = 30.
            var perc = (progressBar.ActualHeight - height) / progressBar.ActualHeight;
            var seconds = perc * progressBar.Maximum;

            return seconds;
        }

        // event
        private void control_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the left-button press handled during tunneling, so handlers later on its route
            // that don't ask for handled events skip it.
            e.Handled = true;
        }


        public SliderY()
        {
            InitializeComponent();
        }


        private void SliderSeconds_MouseDown(object sender, MouseButtonEventArgs e)
        {
            m_mouseDown = true;
            progressBar.CaptureMouse();
            var point = e.GetPosition(progressBar);
            progressBar.Value = SecondsFromMouse(point.Y);
        }

        private void SliderSeconds_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ValueChanged != null)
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
                progressBar.Value = SecondsFromMouse(point.Y);
            }
        }
    }
}
