/*
 * Carries a driver's name and its major and minor version numbers as plain settable values.
 * ToString returns only the name, so anything that displays the object shows no version, and it
 * returns null if the parameterless constructor was used and Name was never set.
 */
namespace DocumentCapture
{
    public class DriverProperty
    {
        #region Private Members

        string name;
        int majorVersion;
        int minorVersion;

        #endregion

        #region Public Properties

        public string Name { 
            get { return name; } 
            set { name = value; } }
        public int MajorVersion { 
            get { return majorVersion; } 
            set { majorVersion = value; } }
        public int MinorVersion { 
            get { return minorVersion; } 
            set { minorVersion = value; } }

        #endregion

        #region Public Methods

        public override string ToString()
        {
            return Name;
        }

        #endregion

        #region Constructors

        public DriverProperty()
        {
        }

        public DriverProperty(string driverName, int majorVer, int minorVer)
        {
            this.Name = driverName;
            this.MajorVersion = majorVer;
            this.MinorVersion = minorVer;
        }

        #endregion
    }
}
