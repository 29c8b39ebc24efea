/*
 * Holds six doubles, X, Y, Z, Rx, Ry and Rz, and reports every assignment to them. Each setter
 * stores its value and then calls one private helper. That helper raises PropertyChanged and then
 * passes the same name to the attached FrameAttribute, when one is set.
 */
using System.ComponentModel;

namespace Valberio.Engine.ValberioObjects
{
    public class FrameValues : INotifyPropertyChanged
    {
        // Private fields for properties
        private double _rx;
        private double _ry;
        private double _rz;
        private double _x;
        private double _y;
        private double _z;

        // Constructor with parameters
        public FrameValues(double x, double y, double z, double rx, double ry, double rz)
        {
            // Fields are written directly rather than through the setters, so construction raises
            // no notifications.
            _rx = rx;
            _ry = ry;
            _rz = rz;
            _x = x;
            _y = y;
            _z = z;
        }

        // Default constructor
        public FrameValues() : this(0, 0, 0, 0, 0, 0)
        {
        }

        // INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler? PropertyChanged;

        // Properties with getters and setters that call NotifyPropertyChanged
        public double Rx
        {
            get { return _rx; }
            set
            {
                // Every assignment notifies, even when the new value equals the old one. The name
                // sent is the lowercase key "rx" rather than the property name, and the other five
                // setters follow the same pattern.
                _rx = value;
                NotifyPropertyChanged("rx");
            }
        }

        public double Ry
        {
            get { return _ry; }
            set
            {
                _ry = value;
                NotifyPropertyChanged("ry");
            }
        }

        public double Rz
        {
            get { return _rz; }
            set
            {
                _rz = value;
                NotifyPropertyChanged("rz");
            }
        }

        public double X
        {
            get { return _x; }
            set
            {
                _x = value;
                NotifyPropertyChanged("x");
            }
        }

        public double Y
        {
            get { return _y; }
            set
            {
                _y = value;
                NotifyPropertyChanged("y");
            }
        }

        public double Z
        {
            get { return _z; }
            set
            {
                _z = value;
                NotifyPropertyChanged("z");
            }
        }

        // Internal property for frame attribute type
        internal FrameAttributeType FrameAttribute { get; set; }

        // Helper method to notify property changes
        private void NotifyPropertyChanged(string info)
        {
            // Event subscribers hear of the change before the FrameAttribute does.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
            // When no FrameAttribute is attached, the null check skips this call, so setters still
            // work without one.
            FrameAttribute?.FramePropertyChanged(this, info);
        }
    }

}
