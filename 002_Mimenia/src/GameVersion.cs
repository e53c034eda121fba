/*
 * Holds a two-part version number, read from text split on '.' or ',', and builds Current once
 * from CurrentBundle.version in the static constructor. Versions compare by Major first and then
 * Minor. A float comparison turns Minor into a decimal fraction sized by its digit count.
 */
using UnityEngine;
using System;

[Serializable]
public struct GameVersion
{
	public int Major;
	public int Minor;
	
	public static GameVersion Current;

	public GameVersion(int _major, int _minor)
	{
		Major = _major;
		Minor = _minor;
	}

	public GameVersion(string _line)
	{
		// Both separators are accepted, so "1,2" and "1.2" give the same version; int.Parse throws
		// on a non-numeric part.
		var split = _line.Split(new char[]{'.', ','});

		Major = int.Parse(split.Get(0, "1"));
		Minor = int.Parse(split.Get(1, "0"));
	}

	static GameVersion()
	{
		Current = new GameVersion(CurrentBundle.version);
	}

	public override string ToString ()
	{
		return Major + "." + Minor;
	}

	public override bool Equals (object obj)
	{
		if (obj is GameVersion)
			return this == (GameVersion)obj;
		else
			return base.Equals(obj);
	}

	public override int GetHashCode ()
	{
		return base.GetHashCode();
	}

	public static bool operator == (GameVersion _ver, float _number)
	{
		// Minor is divided by 10 to the power of its digit count, then compared within 0.001; e.g.
		// 1.25 gives 25/100, so 1.25, while Minor 0 uses Max to avoid Log10(0) and gives 1.0.
		return Math.Abs(_ver.Major + (_ver.Minor/Mathf.Pow(10, Mathf.Floor(Mathf.Log10(Mathf.Max(_ver.Minor, 1))+1))) - _number) < 0.001;
	}

	public static bool operator != (GameVersion _ver, float _number)
	{
		return !(_ver == _number);
	}

	public static bool operator == (GameVersion _lhs, GameVersion _rhs)
	{
		return _lhs.Major == _rhs.Major 
			&& _lhs.Minor == _rhs.Minor;
	}

	public static bool operator != (GameVersion _lhs, GameVersion _rhs)
	{
		return !(_lhs == _rhs);
	}

	public static bool operator >= (GameVersion _lhs, GameVersion _rhs)
	{
		return _lhs > _rhs || _lhs == _rhs;
	}
	
	public static bool operator <= (GameVersion _lhs, GameVersion _rhs)
	{
		return _lhs < _rhs || _lhs == _rhs;
	}
	
	public static bool operator > (GameVersion _lhs, GameVersion _rhs)
	{
		// True when Major is larger, or Majors match and Minor is larger; e.g. 2.0 > 1.9 and 1.10
		// > 1.9.
		return (_rhs.Major == _lhs.Major && _lhs.Minor > _rhs.Minor) || (_lhs.Major > _rhs.Major);
	}

	public static bool operator < (GameVersion _lhs, GameVersion _rhs)
	{
		// Reuses > with the operands swapped, so both orderings share one rule.
		return _rhs > _lhs;
	}
}
