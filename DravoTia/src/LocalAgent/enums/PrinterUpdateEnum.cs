/*
 * Bit flags that choose which printer data an update gathers, with Small, Regular and Full as
 * preset unions of the single bits.
 */
using System;

namespace LocalAgent.enums
{
    [Flags]
    public enum PrinterUpdateEnum
    {
        Id = 1,
        Status = 2,
        Counter = 4,
        Supplies = 8,
        Config = 16,
        Trays = 32,
        Variables = 64,
        Levels = 128,
        Small = Status|Counter|Levels,
        Regular = Status|Counter|Config|Variables|Levels,
        Full = Id|Status|Counter|Supplies|Config|Trays|Variables|Levels
    }
}
