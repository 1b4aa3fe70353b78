using System;

namespace renriTra.Wpf
{
    /// <summary>
    /// Defines a SelectionType
    /// </summary>
    public enum SelectionType
    {
        /// <summary>
        /// Selecting mode - single date mode i.e. one date selected
        /// </summary>
        Single,

        /// <summary>
        /// Selecting mode - multiple dates selected
        /// </summary>
        Multiple,

        /// <summary>
        /// Selecting mode - dates are selected for a week only
        /// </summary>
        Week
    }

    /// <summary>
    /// Defines the displayed type in the calendar item
    /// </summary>
    public enum DisplayType
    {
        /// <summary>
        /// Month
        /// </summary>
        Month,

        /// <summary>
        /// Year
        /// </summary>
        Year,

        /// <summary>
        /// Decade
        /// </summary>
        Decade
    }

    /// <summary>
    /// Defines themes supported by this control
    /// </summary>
    public enum Themes
    {
        /// <summary>
        /// Designed for use with Office2007 Blac
        /// </summary>
        OfficeBlack,

        /// <summary>
        /// Designed for use with Office2007 Blue
        /// </summary>
        OfficeBlue,

        /// <summary>
        /// Designed for use with Office2007 Silver
        /// </summary>
        OfficeSilver,

        /// <summary>
        /// Designed for use with Aero Normal
        /// </summary>
        AeroNormal,

        /// <summary>
        /// Normal theme
        /// </summary>
        Classic,

        /// <summary>
        /// Designed for use with Luna Homestead
        /// </summary>
        LunaHomestead,

        /// <summary>
        /// Designed for use with Luna Normal
        /// </summary>
        LunaNormal,

        /// <summary>
        /// Designed for use with Luna Metallic
        /// </summary>
        LunaMetallic,

        /// <summary>
        /// Designed for use with Royale
        /// </summary>
        Royale,

        /// <summary>
        /// Designed for use with Zune
        /// </summary>
        Zune
    }
}
