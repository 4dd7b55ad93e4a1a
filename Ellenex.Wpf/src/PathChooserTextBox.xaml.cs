/*
 * A user control that holds a folder path as a dependency property, set to C:\ when constructed.
 * Its click handler opens a Windows Forms folder browser that starts at the current path. The
 * chosen folder is written back to Path only when the dialog returns OK.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Forms = System.Windows.Forms;


namespace Ellenex.Wpf
{
    /// <summary>
    /// Interaction logic for PathChooserTextBox.xaml
    /// </summary>
    public partial class PathChooserTextBox : UserControl
    {
        /// <summary>
        /// It is registered without metadata, so its default is null until the constructor assigns
        /// it.
        /// </summary>
        public static DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(PathChooserTextBox));

        [Browsable(true), 
        Description("Path"),
        DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible), 
        Category("Path Category")]
        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        public PathChooserTextBox()
        {
            Path = @"C:\";
            InitializeComponent();
            LayoutRoot.DataContext = this;
        }

        private void browseFolder_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Forms.FolderBrowserDialog();
            dialog.SelectedPath = Path;
            var result = dialog.ShowDialog();
            // Cancel, or any other result, leaves Path unchanged.
            switch (result)
            {
                case Forms.DialogResult.OK:
                    Path = dialog.SelectedPath;
                    break;
            }
        }
    }
}
