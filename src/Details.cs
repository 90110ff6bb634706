using System;

namespace Dazzle.ResourceProvider
{
    [Flags()]
    public enum Details : UInt32
    {
        None = 0,

        LegacyIcon = 0x00000001,
        Icon16 = 0x00000002,
        Icon32 = 0x00000004,
        Icon48 = 0x00000008,
        Icon256 = 0x00000010,
        AllIcons = (Icon16 | Icon32 | Icon48 | Icon256 | LegacyIcon),

        // ORDER of this list must reflect internal representation of details in the optimized internal resource structures
        _HighestBit = 0x00000010,  // must be  highest bit of any explicit details values. If you add a new member, increment this

        _Opaque1 = 0x00000020,
        _Opaque2 = 0x00000040,
        _Opaque3 = 0x00000080,
        _Opaque4 = 0x00000100,
        _Opaque5 = 0x00000200,
        _Opaque6 = 0x00000400,
        _Opaque7 = 0x00000800,
        _Opaque8 = 0x00001000,

        // This makes sure the enum is a full size dword.  Do not remove!
        _AllPossibleValues = 0xFFFFFFFF
    };

}
