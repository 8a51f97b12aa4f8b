/*
 * Holds per-user persisted sizes for the GraphMapSessionVideo layout. Each property is a typed
 * wrapper over the ApplicationSettingsBase indexer, keyed by a string that must match the property
 * name. CallUpgrade starts true, so the first load of a fresh store triggers Upgrade. Saved starts
 * false, so the zero default sizes are not applied until a save has happened.
 */
using System.Configuration;
using System.Windows;

namespace CircuitTools.Layouts
{
    class GraphMapSessionVideoSettings : ApplicationSettingsBase
    {
        [UserScopedSetting()]
        [DefaultSettingValue("true")]
        public bool CallUpgrade
        {
            get
            {
                // The indexer returns object, so this unboxing cast needs the stored value to be
                // exactly a bool.
                return ((bool)this["CallUpgrade"]);
            }
            set
            {
                this["CallUpgrade"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("false")]
        public bool Saved
        {
            get
            {
                return ((bool)this["Saved"]);
            }
            set
            {
                this["Saved"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("0")]
        public double SessionDataGridHeight
        {
            get
            {
                return ((double)this["SessionDataGridHeight"]);
            }
            set
            {
                this["SessionDataGridHeight"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("0")]
        public double VideoGridHeight
        {
            get
            {
                return ((double)this["VideoGridHeight"]);
            }
            set
            {
                this["VideoGridHeight"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("0")]
        public double LeftHandColumnWidth
        {
            get
            {
                return ((double)this["LeftHandColumnWidth"]);
            }
            set
            {
                this["LeftHandColumnWidth"] = value;
            }
        }

        /// <summary>
        /// The "0,0" default is converted by Size's type converter to a 0x0 size, which is distinct
        /// from Size.Empty.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("0,0")]
        public Size OldCanvasSize
        {
            get
            {
                return ((Size)this["OldCanvasSize"]);
            }
            set
            {
                this["OldCanvasSize"] = value;
            }
        }
    }
}
