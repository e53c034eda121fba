using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Парсит в .json, удаляет привязанный объект Entity, создает BuilderEntity
/// </summary>
public class TutorialActionPackEntity : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Entities/Pack";

	protected override void Begin()
	{
		// Упаковать его в json и добавить BuilderEntity c таким же .json
		foreach(EntityBase e in Owner.Targets)
		{
			PackEntity(e);
		}
		Complete();
	}

	/// <summary>
	/// Replaces an entity with a finished builder at the same spot that carries its serialized
	/// state.
	/// </summary>
	private void PackEntity(EntityBase _entity)
	{
		Vector3 pos = _entity.ViewObjectWorldPosition;

		// Serialized before Destroy so the state is captured while the entity is still whole.
		JsonObject json = _entity.Serialize();
		_entity.Destroy(false, true);

		EntityBuilder builder = EntityBuilder.CreateStatic(_entity.EntityData, pos, false);
		builder.BuildTimerComplete();
		builder.JSONData = json;

		// A non-draggable original keeps the packed builder non-draggable too.
		if(!_entity.GetData<ComponentMapObjectData>().mapObject.Draggable)
		{
			builder.GetData<ComponentMapObjectData>().IsDraggable = false;
		}
	}
}
