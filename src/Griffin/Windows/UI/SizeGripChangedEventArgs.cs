/*
 * Event data holding an integer X and Y change; the constructor sets both, and public setters let
 * either be changed afterward.
 */
using System;

namespace Griffin.Windows.UI
{
    public class SizeGripChangedEventArgs : EventArgs
    {
        private int _changeX;
        private int _changeY;

        public int ChangeX
        {
            get { return _changeX; }
            set { _changeX = value; }
        }

        public int ChangeY
        {
            get { return _changeY; }
            set { _changeY = value; }
        }

        /// <summary>
        /// Values are stored as given, so negative or zero changes pass through unchecked.
        /// </summary>
        public SizeGripChangedEventArgs(int changeX, int changeY)
        {
            _changeX = changeX;
            _changeY = changeY;
        }

    }
}
