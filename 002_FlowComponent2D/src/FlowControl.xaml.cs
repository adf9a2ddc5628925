/*
 * Shows a horizontal strip of image covers and keeps covers only for positions near the selected
 * index. Images are stored by position. UpdateIndex calls UpdateRange to create and remove covers
 * and grid children, then animates each realized cover toward the new index and raises
 * SelectedIndexChanged. A drag turns horizontal pointer movement into one-cover steps through
 * ScrollItems. On release, a velocity is set, and a 50 ms timer decays it and keeps stepping.
 * Cover clicks arrive through injectmousedown and injectmouseup: a click on the selected cover
 * accepts it, and a click on any other cover selects that cover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO;
using FlowComponent2D.Properties;
using System.Windows.Threading;

namespace FlowComponent2D
{
    public interface IThumbnailManager
    {
        ImageSource GetThumbnail(string host, string path);
    }

    internal class ImageInfo
    {

        public ImageInfo(string host, string path)
        {
            Host = host;
            Path = path;
        }

        public string Host { get; private set; }
        public string Path { get; private set; }


    }

    public partial class FlowControl : UserControl
    {
        /// <summary>
        /// Covers are realized up to this many positions on either side of the selection, so at
        /// most 17 exist at once. Page moves jump by the same amount.
        /// </summary>
        public const int HalfRealizedCount = 8;
        public const int PageSize = HalfRealizedCount;

        /// <summary>
        /// Keys run from 0 to Count-1, because Add uses the current count as the key.
        /// </summary>
        private readonly Dictionary<int, ImageInfo> imageList = new Dictionary<int, ImageInfo>();
        private readonly Dictionary<string, int> labelIndex = new Dictionary<string, int>();
        private readonly Dictionary<int, string> indexLabel = new Dictionary<int, string>();
        /// <summary>
        /// Realized covers by position. Each cover's Image is a child of BaseGrid, and RemoveCover
        /// keeps the two in step.
        /// </summary>
        private readonly Dictionary<int, Cover> coverList = new Dictionary<int, Cover>();

        /// <summary>
        /// Currently displayed index, -1 while none is
        /// </summary>
        private int index = -1;

        /// <summary>
        /// Lowest realized index
        /// </summary>
        private int firstRealized = -1;
        /// <summary>
        /// Highest realized index
        /// </summary>
        private int lastRealized = -1;

        private Point previousPoint;
        private DispatcherTimer AnimClock;

        public event EventHandler SelectedIndexChanged;
        public event EventHandler SelectedIndexAccepted;

        private void RotateCover(int pos, bool animate)
        {
            if (coverList.ContainsKey(pos))
                coverList[pos].Animate(index, animate);
        }

        private void UpdateIndex(int newIndex)
        {
            if (index != newIndex)
            {
                // Jumps of 8 or more positions, such as from 2 to 12, snap into place with
                // zero-duration animations instead of sliding.
                bool animate = (Math.Abs(newIndex - index) < HalfRealizedCount);
                // This must run before index changes, because it compares the new window with the
                // old one. It also builds new covers with newIndex, so they head straight to their
                // final places.
                UpdateRange(newIndex);
                index = newIndex;
                for(int i = firstRealized; i <= lastRealized; i++)
                    RotateCover(i, animate);

                if (SelectedIndexChanged != null)
                    SelectedIndexChanged(this, new EventArgs());
            }
        }
        private Point StartPos = new Point(0, 0);
        private bool IndexSelect = false;
        private int LastSelect = 0;
        /// <summary>
        /// Called by a cover on mouse down. It records which cover was pressed and whether that
        /// cover was the selected one.
        /// </summary>
        public void injectmousedown(Point Position, int Clickedindex)
        {
            StartPos = Position;
            LastSelect = Clickedindex;
            if (Clickedindex == index)
                IndexSelect = true;
            else
                IndexSelect = false;
        }
        public void injectmouseup(Point Position,int Clickedindex)
        {
            // A press and a release both on the selected cover accept it. Any other click selects
            // the cover that was pressed, which is not necessarily the one released on.
            if (Clickedindex == index && IndexSelect == true)
            {
                if (SelectedIndexAccepted != null)
                    SelectedIndexAccepted(this, new EventArgs());
            }
            else
            {
                UpdateIndex(LastSelect);
            }
        }

        /// <summary>
        /// Takes the cover off the grid and detaches its mouse handlers. Positions that are not
        /// realized are ignored.
        /// </summary>
        private void RemoveCover(int pos)
        {
            if (!coverList.ContainsKey(pos))
                return;

            BaseGrid.Children.Remove(coverList[pos].ThisImage);
            coverList[pos].Destroy();
            coverList.Remove(pos);
        }

        private void UpdateRange(int newIndex)
        {
            // Example: newIndex 10 with 30 images gives the window 2..18. Moving to 11 gives
            // 3..19, so cover 2 is removed below and cover 19 is created in the loop. For newIndex
            // -1 the window is the empty range 0..-1.
            int min = Math.Max(newIndex - HalfRealizedCount, 0);
            int max = Math.Min(newIndex + HalfRealizedCount, imageList.Count - 1);

            // A window that does not overlap the old one is rebuilt from scratch. Otherwise only
            // one end is trimmed, since a move shifts the window in one direction.
            if (lastRealized < min || firstRealized > max)
            {
                BaseGrid.Children.Clear();
                coverList.Clear();
            }
            else
            {
                // Remove from bottom
                if(firstRealized < min)
                    for (int i = firstRealized; i < min; i++)
                        RemoveCover(i);

                // Remove from top
                else if (lastRealized > max)
                    for (int i = lastRealized; i > max; i--)
                        RemoveCover(i);
            }

            for (int i = min; i <= max; i++)
            {
                if (!coverList.ContainsKey(i))
                {
                    Cover cover = new Cover(new ImageInfo(imageList[i].Host,imageList[i].Path), i, newIndex,this);

                    BaseGrid.Children.Add(cover.ThisImage);
                    coverList.Add(i, cover);
                }
            }
            // The window is stored even when it is empty, as after Clear, so the next call
            // compares against it.
            firstRealized = min;
            lastRealized = max;
        }

        protected int FirstRealizedIndex
        {
            get { return firstRealized; }
        }

        protected int LastRealizedIndex
        {
            get { return lastRealized; }
        }


        private bool Scrolling = false;
            private double ScrollVelocity = 0;

           /// <summary>
           /// Velocity is multiplied by this on each tick, so after ten ticks it has dropped to
           /// about a third.
           /// </summary>
           private float deaccelerationFactor = 0.9f;
            /// <summary>
            /// Turns the last drag step in pixels into a release velocity, capped at maxVelocity. A
            /// 10 px step gives 500, and a 20 px step is capped at 750.
            /// </summary>
            private double dragDistanceFactor = 50;

            /// <summary>
            /// Lets at most one drag step scroll per timer tick; AnimClock_Tick clears it.
            /// </summary>
            private bool renderLockFlag = false;
            private double draggedDistance = 0;

            private double maxVelocity = 750;
         public FlowControl()
		{
			this.InitializeComponent();

            MouseMove += ElementFlow_MouseMove;
            MouseDown += ElementFlow_MouseDown;
            MouseLeave += ElementFlow_MouseLeave;
            MouseUp += ElementFlow_MouseUp;

            // Every 50 ms at render priority, the timer clears the drag lock, decays the drag
            // distance and advances the fling. It stops while the control is unloaded.
            AnimClock = new DispatcherTimer(DispatcherPriority.Render);
            AnimClock.Interval = TimeSpan.FromMilliseconds(50);
            AnimClock.Tick += AnimClock_Tick;
            AnimClock.Start();
            Loaded += (sender, e) => AnimClock.Start();
            Unloaded += (sender, e) => AnimClock.Stop();
		}

        void ElementFlow_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // While the button is up, previousPoint follows the pointer, so a drag's first delta
            // is measured from the press point. A rightward drag gives a positive delta, which
            // moves to earlier covers.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (renderLockFlag == false)
                {
                    renderLockFlag = true;
                    Point P = e.GetPosition(this);
                    double movedDist = P.X - previousPoint.X;
                    draggedDistance = movedDist;
                    ScrollItems(movedDist);
                    previousPoint = P;
                }
            }
            else
                previousPoint = e.GetPosition(this);
        }

        void ElementFlow_MouseLeave(object sender, MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // draggedDistance holds the last step, decayed by 0.9 on each tick, so a release after
            // holding still gives a slow fling.
            ScrollVelocity = Math.Min(Math.Max(dragDistanceFactor * draggedDistance, -maxVelocity), maxVelocity);
            draggedDistance = 0;
            DoAutomaticMotion();
            Scrolling = false;
        }
        void ElementFlow_MouseUp(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            ScrollVelocity = Math.Min(Math.Max(dragDistanceFactor * draggedDistance, -maxVelocity), maxVelocity);
            draggedDistance = 0;
            DoAutomaticMotion();
            Scrolling = false;
        }

        void ElementFlow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            ReleaseMouseCapture();
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (renderLockFlag == false)
                {
                    renderLockFlag = true;
                    Point P = e.GetPosition(this);
                    double movedDist = P.X - previousPoint.X;
                    draggedDistance = movedDist;
                    ScrollItems(movedDist);
                    previousPoint = P;
                }
            }

        }
        void AnimClock_Tick(object sender, EventArgs e)
        {
            renderLockFlag = false;
            draggedDistance *= 0.9;

            DoAutomaticMotion();
        }

        /// <summary>
        /// Example: a velocity of 500 decays to 450, which gives 22.5 px over 0.05 s. That is
        /// truncated to 22 before ScrollItems.
        /// </summary>
        void DoAutomaticMotion()
        {
            if (!Scrolling)
            {
                ScrollVelocity *= deaccelerationFactor;
                double time = AnimClock.Interval.TotalMilliseconds / 1000;

                double scrolloffset = time * ScrollVelocity;
                if (Math.Abs(scrolloffset) >= 1)
                    ScrollItems((int)scrolloffset);
            }
        }
        double partialScroll = 0;
        /// <summary>
        /// Moves at most one cover per call, and only the sign of the rounded step count matters.
        /// Movement that rounds to no step is kept, negated, in partialScroll and becomes a step
        /// once it passes 100. For example, four calls of 30 px bring partialScroll to -120, which
        /// adds one step and leaves -20.
        /// </summary>
        private void ScrollItems(double Y)
        {
            const double Step = 100;
            double steps = Math.Round(Y / Step);
            partialScroll += steps * Step - Y;
            Y = steps;
            if (partialScroll > Step)
            {
                Y -= 1;
                partialScroll -= Step;
            }
            if (partialScroll < -Step)
            {
                Y += 1;
                partialScroll += Step;
            }
            if(Y > 0)
                GoToPrevious();
            if(Y < 0)
                GoToNext();
        }
        public IThumbnailManager Cache
        {
            set { Cover.Cache = value; }
        }

        public void GoToNext()
        {
            UpdateIndex(Math.Min(index + 1, imageList.Count - 1));
        }

        public void GoToPrevious()
        {
            UpdateIndex(Math.Max(index - 1, 0));
        }
        

        public void GoToNextPage()
        {
            UpdateIndex(Math.Min(index + PageSize, imageList.Count - 1));
        }

        public void GoToPreviousPage()
        {
            UpdateIndex(Math.Max(index - PageSize, 0));
        }

        public int Count
        {
            get { return imageList.Count; }
        }

        public int Index
        {
            get { return index; }
            set { UpdateIndex(value); }
        }

        private void Add(ImageInfo info)
        {
            // Using the count as the key keeps positions consecutive. UpdateRange realizes the new
            // image only if it falls inside the current window, and the first image added becomes
            // selected.
            imageList.Add(imageList.Count, info);
            UpdateRange(index);

            if (imageList.Count == 1)
                UpdateIndex(0);
        }

        public void Add(string host, string imagePath)
        {
            Add(new ImageInfo(host, imagePath));
        }

        public void Clear()
        {
            imageList.Clear();
            // An index of -1 gives an empty window, so UpdateRange removes every cover. This
            // happens only if an index was set, since UpdateIndex ignores an unchanged index.
            UpdateIndex(-1);
        }

        public string GetPath(int index)
        {
            // Out-of-range positions return the string "-1" instead of throwing.
            if (index < imageList.Count && index >= 0)
                return imageList[index].Path;
            else
                return "-1";
        }
        public void Confirm(int index)
        {
            if (SelectedIndexAccepted != null)
                SelectedIndexAccepted(this, new EventArgs());
        }
        /// <summary>
        /// Reads each Path as an integer and selects the first position whose value equals the
        /// argument, returning false if none does. int.Parse throws FormatException for a
        /// non-numeric path.
        /// </summary>
        public bool SetIndex(int index)
        {
            for (int i = 0; i < imageList.Count; ++i)
            {
                if (int.Parse(imageList[i].Path) == index)
                {
                    UpdateIndex(i);
                    return true;
                }
            }
            return false;
        }
	}
}
