/*
 * Byte-backed scale of room cleanliness, numbered from VeryClean (0) to Dirty (3), so comparing
 * the numeric values follows this order.
 */
using AstraSW.Common.PropertyDefinitions;
using AstraSW.Math.LinearAlgebra;
using AstraSW.Common;
using AstraSW.Common.Documents;
using AstraSW.Common.Events;
using BuildingDesign.Properties;

namespace BuildingDesign.Room
{
    /// <summary>
    /// Enumeration of cleaness of rooms
    /// </summary>
    public enum Cleanness : byte
    {
        VeryClean,
        Clean,
        Standard,
        Dirty
    }
}
