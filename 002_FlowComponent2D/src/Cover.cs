/*
 * Wraps one thumbnail Image that FlowControl shows at a fixed position in its strip. The image
 * comes from the shared thumbnail manager set through Cache. Animate places the image relative to
 * the selected index by animating its margin and width. Mouse presses and releases on the image
 * are passed to the parent FlowControl together with this cover's position. Destroy detaches those
 * handlers when the parent removes the cover.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace FlowComponent2D
{
    public interface ICover
    {
        void Animate(int index, bool animate);
        void Destroy();
    }

    class Cover : ModelVisual3D, ICover
    {
        public static readonly TimeSpan AnimationDuration = TimeSpan.FromMilliseconds(400);
        public const double CoverStep = .8;

        /// <summary>
        /// Shared by every Cover and set through Cache; if it is not set before the first cover is
        /// built, LoadImageSource throws InvalidOperationException.
        /// </summary>
        private static IThumbnailManager thumbCache;

        public readonly Image ThisImage;

        private readonly ImageSource imageSource;

        private readonly int pos;

        private readonly string imageName;

        private FlowControl Parent;
        private static ImageSource LoadImageSource(ImageInfo info)
        {
            if (thumbCache == null)
                throw new InvalidOperationException("No thumbnail cache.");

            return thumbCache.GetThumbnail(info.Host, info.Path);
        }
        public Cover(ImageInfo info,int coverPos, int currentPos, FlowControl ThisParent)
        {
            Parent = ThisParent;
            pos = coverPos;
            // Only the last path segment is kept, for ToString.
            imageName = new FileInfo(info.Path).Name;
            imageSource = LoadImageSource(info);
            ThisImage = new Image();
            ThisImage.Source = imageSource;
            // The cover starts off to the side, 100 px further out per step from currentPos, and
            // slides to the place Animate gives it. With coverPos 3 and currentPos 1 the offset
            // is 800, so the image starts at left margin 800 and slides to 240 over 0.3 s.
            int placementOffset = 600 + (coverPos - currentPos) * 100;
            if (coverPos < currentPos)
                placementOffset = 600 + (currentPos - coverPos) * 100;
            if(currentPos > coverPos)
                ThisImage.Margin = new Thickness(-600-placementOffset, 0, 0, 0);
            else
                ThisImage.Margin = new Thickness(placementOffset, 0, 0, 0);
            ThisImage.Width = 100;
            // The animation starts from the offset margin set above, so the cover slides in; its
            // width grows to 200 if this cover is the selected one.
            Animate(currentPos, true);
            ThisImage.MouseDown += new MouseButtonEventHandler(ThisImage_MouseDown);
            ThisImage.MouseUp += new MouseButtonEventHandler(ThisImage_MouseUp);
        }

        /// <summary>
        /// Reports the point relative to the parent together with this cover's position, so
        /// FlowControl can tell which cover was hit.
        /// </summary>
        void ThisImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Parent.injectmouseup(e.GetPosition(Parent), pos);
        }

        void ThisImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Parent.injectmousedown(e.GetPosition(Parent), pos);
        }

        public static IThumbnailManager Cache
        {
            set { thumbCache = value; }
        }

        /// <summary>
        /// Example: pos 5 with index 5 gives offset 600, margin 0 and width 200. Pos 3 with index 5
        /// gives 600 - 140 - 100 = 360, so the left margin is -240.
        /// </summary>
        public void Animate(int index, bool animate)
        {
            int placementOffset = 600 + (pos - index) * 70;
            if (placementOffset < 0)
                placementOffset = 0;
            if (pos > index)
                placementOffset += 100;
            if (pos < index)
                placementOffset -= 100;
            // Covers at odd positions other than the selected one sit 100 px lower, which staggers
            // the row.
            double vOffset = pos % 2 * 100;
            if(pos == index)
                vOffset = 0;
            ThicknessAnimation moveAnimation = new ThicknessAnimation(new Thickness(placementOffset - 600, vOffset, -placementOffset + 600, 0), new Duration(TimeSpan.FromSeconds(animate ? .3 : 0)));
            ThisImage.BeginAnimation(FrameworkElement.MarginProperty, moveAnimation);
            double Size = 100;
            if (pos == index)
                Size *= 2;
            DoubleAnimation sizeAnimation = new DoubleAnimation( Size,new Duration(TimeSpan.FromSeconds(animate ? .3 : 0)));
            ThisImage.BeginAnimation(FrameworkElement.WidthProperty, sizeAnimation);
        }

        public void Destroy()
        {
            // A new delegate for the same method and target compares equal, so these lines detach
            // the handlers added in the constructor.
            ThisImage.MouseDown -= new MouseButtonEventHandler(ThisImage_MouseDown);
            ThisImage.MouseUp -= new MouseButtonEventHandler(ThisImage_MouseUp);
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", pos, imageName);
        }
    }
}
