/*
 * Fills two list boxes with a hundred numbered items, then adds each .jpg file in one folder to
 * the Flow control, giving it a ThumbnailManager as its Cache. When Flow raises
 * SelectedIndexAccepted, the window title becomes the path of the current item.
 */
using System;
using System.IO;
using System.Windows;

namespace DragListbox
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            for (int i = 1; i <= 100; i++)
            {
                VerticalList.Items.Add("Item " + i);
                HorizontalList.Items.Add("Item " + i);
            }

            // The folder named on the command line, else the user's Pictures folder.
            string[] args = Environment.GetCommandLineArgs();
            string folder = args.Length > 1 ? args[1] : Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

            Flow.Cache = new ThumbnailManager();
            // Directory.GetFiles throws if the folder does not exist, so an invalid command-line
            // folder stops the window from being built.
            foreach (string file in Directory.GetFiles(folder, "*.jpg"))
                Flow.Add(folder, Path.GetFileName(file));
        }

        void Flow_SelectedIndexAccepted(object sender, EventArgs e)
        {
            Title = Flow.GetPath(Flow.Index);
        }
    }
}
