/*
 * Per-entity state of a component: Init binds it to its entity and owner, frame and per-second
 * updates plus view and state changes drive it, and it is saved to JSON.
 */
namespace Mimenia.SDK.Entities
{
	public interface iComponentData
	{
		EntityBase Entity { get; }

		iComponent GetOwner { get; }

		iComponentSettings GetSettings { get; }

		void Init(EntityBase _entity, iComponent _component);

		void Destroy();

		void UpdateFrame();

		void UpdateSecond(float _delta);

		void OnViewEnable(EntityView _viewObject);

		void OnViewDisable();

		void OnStateChanged(byte _stateIndex);

		JsonObject Serialize();

		void Deserialize(JsonObject _data);

		string NameShort();
	}
}
