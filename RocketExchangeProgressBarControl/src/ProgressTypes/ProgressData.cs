/*
 * Holds one file's size, fixed at construction, and a settable count of how much of it has been
 * exchanged, which starts at zero. Neither value is checked against the other.
 */
using RocketExchangeProgressBarControl.PRINEFEN;
using System.Windows;
using System.Windows.Controls;

namespace RocketExchangeProgressBarControl.ProgressTypes
{
    internal class ProgressData
    {
        private double _fileSize;
        private double _fileExchanged = 0;

        public ProgressData(double size)
        {
            _fileSize = size;
        }

        public double FileSize
        {
            get
            {
                return _fileSize;
            }
        }

        public double FileExchanged
        {
            get
            {
                return _fileExchanged;
            }
            set
            {
                _fileExchanged = value;
            }
        }
    }

}
