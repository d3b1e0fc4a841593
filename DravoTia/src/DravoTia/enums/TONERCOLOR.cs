/*
 * Each toner color carries a numeric code and a display color through its attribute. The code
 * differs from the enum value: unknownColor has enum value 0 but code -2, and black has value 3
 * but code 1. Display strings repeat, so a string does not map back to one member.
 */
namespace DravoTia.enums;

public enum TONERCOLOR
{
    [TonerColorAttr(-2, "unknown")]
    unknownColor,
    [TonerColorAttr(-1, "unknown")]
    unset,
    [TonerColorAttr(0, "unknown")]
    unknown,
    [TonerColorAttr(1, "black")]
    black,
    [TonerColorAttr(2, "cyan")]
    cyan,
    [TonerColorAttr(3, "magenta")]
    magenta,
    [TonerColorAttr(4, "yellow")]
    yellow,
    [TonerColorAttr(5, "white")]
    white,
    [TonerColorAttr(6, "red")]
    red,
    [TonerColorAttr(7, "green")]
    green,
    [TonerColorAttr(8, "blue")]
    blue,
    [TonerColorAttr(9, "black")]
    photoBlack,
    [TonerColorAttr(10, "black")]
    matteBlack,
    /// <summary>
    /// The light shades use hex color strings instead of color names.
    /// </summary>
    [TonerColorAttr(11, "#E0FFFF")]
    lightCyan,
    [TonerColorAttr(12, "#FFE0FF")]
    lightMagenta,
    [TonerColorAttr(13, "#FFFFE0")]
    lightYellow,
    [TonerColorAttr(14, "lightgray")]
    lightGray,
    [TonerColorAttr(15, "black")]
    mattBlack,

    /// <summary>
    /// The code 99 is not the enum value, which is 18.
    /// </summary>
    [TonerColorAttr(99, "other")]
    other
}
