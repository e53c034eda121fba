using System;

// A System.Type kept as its name, so it can be saved in data. TypeName is the full name
// ("Mimenia.SDK.Entities.EntityProducer"), or the short name of a type of the game or of the engine. One that
// names no type equals null.
[Serializable]
public class TypeSerialized
{
	public string TypeName;

	[NonSerialized]
	private Type type;

	[NonSerialized]
	private string resolvedName;

	public TypeSerialized()
	{
	}

	public TypeSerialized(Type _type)
	{
		Type = _type;
	}

	public TypeSerialized(string _typeName)
	{
		TypeName = _typeName;
	}

	public Type Type
	{
		get
		{
			if (resolvedName != TypeName)
			{
				type = Resolve(TypeName);
				resolvedName = TypeName;
			}
			return type;
		}
		set
		{
			type = value;
			TypeName = value != null ? value.FullName : null;
			resolvedName = TypeName;
		}
	}

	private static Type Resolve(string _name)
	{
		if (string.IsNullOrEmpty(_name))
			return null;

		var assemblies = new[] { typeof(TypeSerialized).Assembly, typeof(UnityEngine.Object).Assembly };
		var found = Type.GetType(_name) ?? assemblies[0].GetType(_name) ?? assemblies[1].GetType(_name);
		if (found != null)
			return found;

		foreach (var assembly in assemblies)
			foreach (var candidate in assembly.GetTypes())
			{
				if (candidate.Name == _name)
					return candidate;
			}
		return null;
	}

	public override string ToString()
	{
		return Type != null ? Type.FullName : "None";
	}

	public override bool Equals(object _other)
	{
		var other = _other as TypeSerialized;
		if (ReferenceEquals(other, null))
			return _other == null && Type == null;
		return other.Type == Type;
	}

	public override int GetHashCode()
	{
		return Type != null ? Type.GetHashCode() : 0;
	}

	public static implicit operator Type(TypeSerialized _type)
	{
		return ReferenceEquals(_type, null) ? null : _type.Type;
	}

	public static implicit operator TypeSerialized(string _typeName)
	{
		return new TypeSerialized(_typeName);
	}

	public static bool operator ==(TypeSerialized _lhs, TypeSerialized _rhs)
	{
		Type left = _lhs;
		Type right = _rhs;
		return left == right;
	}

	public static bool operator !=(TypeSerialized _lhs, TypeSerialized _rhs)
	{
		return !(_lhs == _rhs);
	}
}
