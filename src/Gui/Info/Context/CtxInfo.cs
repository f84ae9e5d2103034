using System;
using De.Selveria.ZRobocopy.Gui.Helper;
using De.Selveria.ZRobocopy.Robo;

namespace De.Selveria.ZRobocopy.Gui.Info.Context
{
    /// <summary>
    /// Content handler for the info window
    /// </summary>
    public class CtxInfo : ContextBase
    {
        private string _versionString;

        /// <summary>
        /// The version of ZRobocopy as string
        /// </summary>
        public string VersionString
        {
            get => _versionString;
            set
            {
                if (value != _versionString)
                {
                    _versionString = value;
                    OnPropertyChanged(nameof(VersionString));
                }
            }
        }

        /// <summary>
        /// Initialize the handler, version string
        /// </summary>
        /// <param name="zRobocopyRoot"></param>
        public void Initialize(ZRobocopyRoot zRobocopyRoot)
        {
            // A null root, a null version object or a null version string all throw
            // ArgumentNullException naming zRobocopyRoot, so VersionString is never set to null
            // here.
            VersionString = zRobocopyRoot?.ZRoboVersion?.RVersionStr ??
                            throw new ArgumentNullException(nameof(zRobocopyRoot));
        }
    }
}
