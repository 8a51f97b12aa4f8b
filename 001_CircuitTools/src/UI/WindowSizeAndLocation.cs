/*
 * Holds per-user persisted placement of the application window (location, size and WindowState)
 * plus upgrade and saved flags. Each property is a typed wrapper over the ApplicationSettingsBase
 * indexer, keyed by its property name. The string defaults are converted to the property types
 * when first read.
 */
using System.Configuration;
using System.Windows;

namespace CircuitTools
{
    class WindowSizeAndLocation : ApplicationSettingsBase
    {
        /// <summary>
        /// Starts true, so the first load of a fresh store can call Upgrade once and then clear it.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("true")]
        public bool CallUpgrade
        {
            get
            {
                return ((bool)this["CallUpgrade"]);
            }
            set
            {
                this["CallUpgrade"] = value;
            }
        }

        /// <summary>
        /// Starts false in a fresh store, where the placement values below hold only their
        /// defaults.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("false")]
        public bool ApplicationSaved
        {
            get
            {
                return ((bool)(this["ApplicationSaved"]));
            }
            set
            {
                this["ApplicationSaved"] = value;
            }
        }

        /// <summary>
        /// "-10,-10" is converted by Point's type converter to a point left of and above the
        /// origin.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("-10,-10")]
        public Point ApplicationLocation
        {
            get
            {
                return ((Point)(this["ApplicationLocation"]));
            }
            set
            {
                this["ApplicationLocation"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("0,0")]
        public Size ApplicationSize
        {
            get
            {
                return ((Size)(this["ApplicationSize"]));
            }
            set
            {
                this["ApplicationSize"] = value;
            }
        }

        /// <summary>
        /// The string "Maximized" is converted to WindowState.Maximized; the indexer value is then
        /// unboxed to the enum.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("Maximized")]
        public WindowState ApplicationState
        {
            get
            {
                return ((WindowState)this["ApplicationState"]);
            }
            set
            {
                this["ApplicationState"] = value;
            }
        }

    }
}
