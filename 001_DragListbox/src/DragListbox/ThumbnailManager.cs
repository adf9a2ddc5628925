using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FlowComponent2D;

namespace DragListbox
{
    /// <summary>
    /// Draws the FlowControl's covers: host is the folder that holds the image, path its file name.
    /// </summary>
    class ThumbnailManager : IThumbnailManager
    {
        public ImageSource GetThumbnail(string host, string path)
        {
            return new BitmapImage(new Uri(Path.GetFullPath(Path.Combine(host, path))));
        }
    }
}
