/*
 * An indicator model with four states that maps its current state to a color name for binding.
 * SetState stores the state and raises PropertyChanged with an empty name, which WPF reads as all
 * properties changing, so LedColor is read again.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Ellenex.Wpf
{
    public enum SimpleLedState
    {
        GREEN,
        RED,
        YELLOW,
        GRAY
    }

    public class SimpleLed : INotifyPropertyChanged
    {
        /// <summary>
        /// This is GREEN, the enum's first value, until SetState is called.
        /// </summary>
        SimpleLedState _state;

        public event PropertyChangedEventHandler PropertyChanged;

        public void SetState(SimpleLedState state)
        {
            this._state = state;
            NotifyPropertyChanged(string.Empty);
        }

        public string LedColor
        {
            get
            {
                // Any value outside the four named members, such as a cast integer, yields
                // Transparent.
                if (_state == SimpleLedState.GREEN) return "LightGreen";
                else if (_state == SimpleLedState.RED) return "Red";
                else if (_state == SimpleLedState.YELLOW) return "Yellow";
                else if (_state == SimpleLedState.GRAY) return "Gray";
                else return "Transparent";
            }
        }

        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
