/// <summary>
/// Class marker attribute with no data, inherited by subclasses, applied once.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public class HideEntitiesAttribute:System.Attribute
{}
