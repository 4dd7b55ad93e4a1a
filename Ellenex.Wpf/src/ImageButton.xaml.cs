/*
 * A Button subclass with two dependency properties: Text, which defaults to empty, and Image,
 * which defaults to null. Its layout root uses the button itself as data context, so content there
 * can bind to both.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Ellenex.Wpf
{
    public partial class ImageButton : Button
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ImageButton), new UIPropertyMetadata(""));
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(ImageButton), new UIPropertyMetadata(null));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }


        public ImageButton()
		{
            InitializeComponent();
            // This runs after InitializeComponent, which creates LayoutRoot.
            LayoutRoot.DataContext = this;
		}
	}
}
