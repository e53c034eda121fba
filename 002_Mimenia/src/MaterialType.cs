/// <summary>
/// Kinds of material an object can use; only Grayscale is defined.
/// </summary>
public enum MaterialType : byte
{
	Grayscale
}
