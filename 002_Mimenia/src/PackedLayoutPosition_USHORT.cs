/*
 * The same bit-field helper for a ushort pack. Set rejects values above the maximum and replaces
 * only the field's bits, Get shifts them back down, and Compare checks whether two packs hold
 * equal values in the field. Size 2 with offset 14 gives mask 0xC000 and maximum 3.
 */
using System;

public struct PackedLayoutPosition_USHORT
{
	private readonly int maxValue;
	private readonly byte bitOffset;
	private readonly ushort maskSelect;

	public PackedLayoutPosition_USHORT(byte _bitSize, byte _bitOffset)
	{
		maxValue = (1 << _bitSize) - 1;
		bitOffset = _bitOffset;

		maskSelect = (ushort)(~(0xffff << _bitSize) << bitOffset);
	}

    public ushort Set(ushort _pack, ushort _value)
    {
        if (_value > maxValue)
        {
            throw new ArgumentOutOfRangeException(
                "_value",
                "Maximum value is " + maxValue
            );
        }

        return (ushort)((_pack & ~maskSelect) | _value << bitOffset);
    }

    public ushort Set(ushort _pack, bool _value)
    {
        return Set(_pack, (ushort)( _value? 1: 0 ));
    }

    public ushort Get(ushort _pack)
    {
        return (ushort)((_pack & maskSelect) >> bitOffset);
    }

    public bool Compare(ushort _pack1, ushort _pack2)
    {
    	return Get( _pack1 ) == Get( _pack2 );
    }
}
