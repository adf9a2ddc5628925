/*
 * Turns a ListBox into a touch-style list that scrolls vertically when dragged and keeps gliding
 * after release. Mouse handlers measure the pointer's Y movement against previousPoint and pass it
 * to ScrollItems, which finds the ScrollViewer two levels down the visual tree. On release or
 * leave, the last drag step becomes a clamped velocity. A 50 ms timer then calls DoAutomaticMotion
 * each tick, shrinking that velocity until a step falls below one unit. renderLockFlag links the
 * two paths: each drag step sets it and only a timer tick clears it.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;

namespace LB_Custom_WPF_Controls
{
    public class DragListbox : ListBox
    {
        Point previousPoint;
        DispatcherTimer AnimClock;
        bool Scrolling=false;
        double ScrollVelocity=0;
        /// <summary>
        /// Velocity is multiplied by this on every automatic step, so 90% of it survives each 50 ms
        /// tick.
        /// </summary>
        float deaccelerationFactor=.9f; 
        /// <summary>
        /// Turns the last per-event drag delta into a velocity: a 6 px step gives 300 units per
        /// second.
        /// </summary>
        double dragDistanceFactor=50;
        /// <summary>
        /// Only one drag step is applied per tick. Moves that arrive in between are skipped and
        /// leave previousPoint unchanged, so the next accepted step covers their distance too.
        /// </summary>
        bool renderLockFlag=false;
        double draggedDistance=0; 
        double maxVelocity=750;
        /// <summary>
        /// Starts at MinValue, so a tick before any automatic scroll finds the 5 s window already
        /// over and does not restart the timer.
        /// </summary>
        DateTime LastScroll=DateTime.MinValue;
        /// <summary>
        /// Pixel remainder carried between calls when ScrollItems rounds a distance to whole items.
        /// </summary>
        double partialScroll=0;
        /// <summary>
        /// Pixels assumed per item when the ScrollViewer's offsets count items.
        /// </summary>
        double ItemSize = 20; 

        public DragListbox():base()
        {
            AnimClock = new DispatcherTimer(DispatcherPriority.Render);
            AnimClock.Interval = System.TimeSpan.FromMilliseconds(50); 
            AnimClock.Tick += new EventHandler(AnimClock_Tick); 

            ScrollViewer.SetHorizontalScrollBarVisibility(this,ScrollBarVisibility.Hidden); 
            ScrollViewer.SetVerticalScrollBarVisibility(this,ScrollBarVisibility.Hidden);

        }


        /// <summary>
        /// CanContentScroll is true during the clear and false afterwards, so later scrolling is
        /// pixel-based and ScrollItems skips its item rounding. If no ScrollViewer is found, the
        /// dereference throws and the empty catch swallows it; the items are cleared either way.
        /// </summary>
        public void ClearAllItems()
        {
            try
            {
                ScrollViewer S = null;

                DependencyObject d = VisualTreeHelper.GetChild(this, 0);

                if (d != null)
                {
                    S = VisualTreeHelper.GetChild(d, 0) as ScrollViewer;
                }


                S.CanContentScroll = true;

                

            }
            catch
            {
            }

            this.Items.Clear(); 


            
                       
            try
            {
                ScrollViewer S = null;

                DependencyObject d = VisualTreeHelper.GetChild(this, 0);

                if (d != null)
                {
                    S = VisualTreeHelper.GetChild(d, 0) as ScrollViewer;
                }


                S.CanContentScroll = false;

            }
            catch
            {
            }
        }

        public void SetMaxVelocity(double NewVelocity)
        {
            // The argument is a multiple of the default, so 2 allows speeds up to 1500.
            maxVelocity = NewVelocity * 750; 
        }


        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);
            // Capture is dropped at once, so pointer-leave events still fire and OnMouseLeave can
            // end the drag.
            this.ReleaseMouseCapture();

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Marks a drag in progress; DoAutomaticMotion does nothing while this is true, so
                // a glide stops under the pointer.
                Scrolling = true; 
                if (renderLockFlag == false)
                {
                    
                    renderLockFlag = true;
                    Point pt = e.GetPosition(this);
                    double D = pt.Y - previousPoint.Y;
                    draggedDistance = D; 

                    ScrollItems(D);
                    previousPoint = pt;
                    
                }
                if (!AnimClock.IsEnabled) AnimClock.Start(); 
            }

            
        }


        protected override void  OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Applies a drag step on press, measured from the position that OnMouseMove last recorded
        /// while no button was held.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            this.ReleaseMouseCapture(); 

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (renderLockFlag == false)
                {
                    renderLockFlag = true;
                    Point pt = e.GetPosition(this);
                    double D = pt.Y - previousPoint.Y;
                    draggedDistance = D; 

                    ScrollItems(D);
                    previousPoint = pt;

                }
                if (!AnimClock.IsEnabled) AnimClock.Start();
            }

        }



        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Only the last recorded step sets the fling speed: a 6 px step gives 300, and a 20 px
            // step gives 1000, which is clamped to 750.
            ScrollVelocity = Math.Min(Math.Max(dragDistanceFactor * draggedDistance, -maxVelocity), maxVelocity);
            // After this reset, a later leave or up with no new drag sets the velocity to 0.
            draggedDistance = 0; 

            // Runs before Scrolling is cleared, so it moves the list only if Scrolling was already
            // false.
            DoAutomaticMotion();
            Scrolling = false; 
            if (!AnimClock.IsEnabled) AnimClock.Start();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // Same release path as OnMouseLeave, so a leave that follows an up sees
            // draggedDistance 0 and sets the velocity to zero.
            ScrollVelocity = Math.Min(Math.Max(dragDistanceFactor * draggedDistance, -maxVelocity), maxVelocity);
            draggedDistance = 0; 

            DoAutomaticMotion();
            Scrolling = false; 
            if (!AnimClock.IsEnabled) AnimClock.Start();
        }


        private void AnimClock_Tick(object sender, EventArgs e)
        {
            // The timer is stopped here and restarted at the end only while an automatic scroll
            // has happened within the last 5 s, so it winds down by itself after the glide ends.
            AnimClock.Stop(); 
            try
            {
                ScrollViewer S = null;

                DependencyObject d = VisualTreeHelper.GetChild(this, 0);

                if (d != null)
                {
                    S = VisualTreeHelper.GetChild(d, 0) as ScrollViewer;
                }

                

                // Reopens the drag lock so the next pressed mouse move can scroll.
                renderLockFlag = false;
                AnimClock.Interval = System.TimeSpan.FromMilliseconds(50);

                if (DoAutomaticMotion())
                {
                    LastScroll = DateTime.Now; 
                }
            }
            catch
            {
            }

            if ((DateTime.Now - LastScroll).TotalSeconds < 5) AnimClock.Start();
        }

        /// <summary>
        /// Decays the velocity and turns it into one tick's distance. Starting from 300: 270 × 0.05
        /// s = 13.5, truncated to 13; next 243 gives 12.15, truncated to 12. Motion ends once the
        /// magnitude falls below 20. Returns true only when it scrolled.
        /// </summary>
        private bool DoAutomaticMotion()
        {
            if (!Scrolling)
            {
                ScrollVelocity = ScrollVelocity * deaccelerationFactor;
                double timeInSec = AnimClock.Interval.TotalMilliseconds / 1000;

                double Y = timeInSec * ScrollVelocity;

                if (Math.Abs(Y) >= 1)
                {
                    ScrollItems((int)Y);

                    return true;
                }
                else
                {
                    return false;
                }

            }

            return false;

        }

        /// <summary>
        /// The offset moves opposite to Y, so a downward drag (positive Y) lowers the offset and
        /// the content follows the pointer. If the ScrollViewer isn't found, nothing moves.
        /// </summary>
        private void ScrollItems(double Y)
        {

            ScrollViewer S = null;

            DependencyObject d = VisualTreeHelper.GetChild(this, 0);

            if (d != null)
            {
                S = VisualTreeHelper.GetChild(d, 0) as ScrollViewer;
            }

            if (S != null)
            {
                // When offsets count items, pixels are rounded to whole items and the error is
                // kept in partialScroll. With Y=25 each call gives 1 item and a −5 remainder; on
                // the fifth call the remainder is −25, below −20, so that call scrolls 2 items and
                // the remainder returns to −5.
                if (S.CanContentScroll == true)
                {
                    double X = Math.Round(Y/ItemSize);
                    partialScroll += X * ItemSize - Y;
                    Y = X;

                    if (partialScroll > ItemSize)
                    {
                        Y -= 1; 
                        partialScroll -= ItemSize;
                    }
                    if (partialScroll < -ItemSize)
                    {
                        Y += 1;
                        partialScroll += ItemSize;
                    }
                }

                S.ScrollToVerticalOffset(S.VerticalOffset - Y);
            }

        }




        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (renderLockFlag == false)
                {
                    renderLockFlag = true;
                    Point pt = e.GetPosition(this);
                    double D = pt.Y - previousPoint.Y;
                    draggedDistance = D; 

                    ScrollItems(D);
                    previousPoint = pt;

                }
                if (!AnimClock.IsEnabled) AnimClock.Start();

            }
            else
            {
                // With no button held, the position is only recorded, so the first drag step
                // starts from the actual press point.
                previousPoint = e.GetPosition(this);
            }
        }
    }
}
