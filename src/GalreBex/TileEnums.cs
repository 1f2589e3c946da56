/*
 * Defines the enums for toolbar side and for tile visibility, access and action; access and action
 * values are explicitly numbered 1 to 7 and mapped to matching digit strings for XML.
 */
using System.Xml.Serialization;
using GalreBex.Utilities.Communication;

namespace GalreBex
{
    #region Enums

    public enum ToolbarSide
    {
        Left,
        Right,
        All
    }

    /// <summary>
    /// Carries no XmlEnum attributes or explicit values, so members number from 0 and XmlSerializer
    /// writes them by name.
    /// </summary>
    public enum TileVisibilityState
    {
        Visible,
        VisibleLocked,
        RequiresPurchase,
        Hidden
    }

    public enum TileAccessType
    {
        /// <summary>
        /// XmlEnum makes XmlSerializer write and read the digit string instead of the member name,
        /// so VISIBLE_TO_ALL appears as "1".
        /// </summary>
        [XmlEnum("1")] VISIBLE_TO_ALL = 1,
        [XmlEnum("2")] VISIBLE_LOCKED_UNTIL_SIGNIN = 2,
        [XmlEnum("3")] VISIBLE_LOCKED_UNTIL_ENTITLED = 3,
        [XmlEnum("4")] HIDDEN_WHEN_SIGNIN = 4,
        [XmlEnum("5")] HIDDEN_WHEN_ENTITLED = 5,
        [XmlEnum("6")] HIDDEN_UNTIL_SIGNIN = 6,
        [XmlEnum("7")] HIDDEN_UNTIL_ENTITLED = 7
    }

    public enum TileAction
    {
        [XmlEnum("1")] LINKTOSTAGE = 1,
        [XmlEnum("2")] LINKTOCONTENT = 2,
        [XmlEnum("3")] APPBROWSER = 3,
        [XmlEnum("4")] NOTHING = 4,
        [XmlEnum("5")] SYSTEMBROWSERLINK = 5,
        [XmlEnum("6")] APPINSTRUCTION = 6,
        [XmlEnum("7")] STARTPURCHASE = 7
    }
    #endregion

}
