/*
 * Code-behind for a splash window that shows the entry assembly's file version, a beta marker and
 * a debug marker. Each of these is read from the file version info every time its property is
 * read. Mouse-down and key-down handlers are attached in the constructor. They close the window
 * only after a caller sets CloseOnClickOrButton to true, and closing detaches both handlers first.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace Ellenex.IolinkAnalyzer.Gui
{
    public partial class MySplashScreen : Window
    {
        /// <summary>
        /// The delegates are kept in fields so the same instances can be detached when the window
        /// closes.
        /// </summary>
        private readonly MouseButtonEventHandler
            myMouseButtonHandler;

        private readonly KeyEventHandler
            myKeyEventHandler;

        public MySplashScreen()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
            // Clicks and key presses are ignored until a caller enables closing.
            CloseOnClickOrButton = false;

            //Set your event handler
            myMouseButtonHandler =
                mouseButtonEventHandler;
            myKeyEventHandler =
                keyEventHandler;

            Mouse.AddMouseDownHandler(this, myMouseButtonHandler);
            Keyboard.AddKeyDownHandler(this, myKeyEventHandler);
        }

        public bool CloseOnClickOrButton { get; set; }

        public Visibility IsBetaVisible
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();
                var myfileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
                // An odd build number marks a beta: build 7 shows the marker and build 8 hides it.
                // The setter does nothing, so writes from bindings are dropped.
                if (myfileVersion.FileBuildPart%2 == 0)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
            set { }
        }

        public Visibility IsDebugVisible
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly();
                var myfileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);
                // Shown only when the version info reports a debug build.
                if (!myfileVersion.IsDebug)
                {
                    return Visibility.Hidden;
                }
                return Visibility.Visible;
            }
            set { }
        }

        private void mouseButtonEventHandler(object sender,
            MouseButtonEventArgs e)
        {
            if (CloseOnClickOrButton)
            {
                close();
            }
        }


        private void keyEventHandler(object sender, KeyEventArgs e)
        {
            if (CloseOnClickOrButton)
            {
                close();
            }
        }

        /// <summary>
        /// Both handlers are removed here because closing can be triggered by either one. The mouse
        /// removal builds a new delegate for the same method on this instance, which compares equal
        /// to the stored one.
        /// </summary>
        private void close()
        {
            //Remove handler since could be done from Keyboad or Mouse
            Mouse.RemoveMouseDownHandler(this,
                new MouseButtonEventHandler(mouseButtonEventHandler));
            Keyboard.RemoveKeyDownHandler(this, myKeyEventHandler);

            Close();
        }

        public string VersionString
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly();
                var fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location);

                // Example: file version 2.1.5 in a debug build gives "Version 2-1-5 - debug".
                string retval = string.Format("Version {0}-{1}-{2}", fileVersion.FileMajorPart, fileVersion.FileMinorPart,
                    fileVersion.FileBuildPart);

                if (fileVersion.IsDebug)
                {
                    retval += " - debug";
                }

                return retval;
            }
        }
    }
}
