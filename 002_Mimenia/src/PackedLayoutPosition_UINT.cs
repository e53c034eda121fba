/*
 * Describes one bit field inside a packed uint. The constructor builds a mask of _bitSize bits
 * shifted left by _bitOffset. Set clears that field and writes a value after checking that it
 * fits, and Get extracts it. Size 3 with offset 4 gives mask 0x70 and maximum 7.
 */
using System;

public struct PackedLayoutPosition_UINT
{
	private readonly int maxValue;
	private readonly byte bitOffset;
	private readonly uint maskSelect;

	public PackedLayoutPosition_UINT(byte _bitSize, byte _bitOffset)
	{
		maxValue = (1 << _bitSize) - 1;
		bitOffset = _bitOffset;

		maskSelect = ~(0xFFFFFFFF << _bitSize) << bitOffset;
	}

    public uint Set(uint _pack, uint _value)
    {
        if (_value > maxValue)
        {
            throw new ArgumentOutOfRangeException(
                "_value",
                "Maximum value is " + maxValue
            );
        }

        return (_pack & ~maskSelect) | _value << bitOffset;
    }

    public uint Set(uint _pack, bool _value)
    {
        return Set(_pack, (uint)( _value? 1u: 0u ));
    }

    public uint Get(uint _pack)
    {
        return (_pack & maskSelect) >> bitOffset;
    }

    public bool Compare(uint _pack1, uint _pack2)
    {
    	return Get( _pack1 ) == Get( _pack2 );
    }
}
