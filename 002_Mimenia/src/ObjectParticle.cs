/*
 * Moves a sprite each frame by velocity, spin, gravity and per-axis drag, and can bounce it at
 * local height zero. It fades it over Life, then destroys its GameObject.
 */
using UnityEngine;

public class ObjectParticle : MonoBehaviour
{
	public float Life;
	public Vector3 AngleSpeed;
	public Vector3 Speed;
	public Vector3 Gravity;
	public bool UseBounce;
	public Vector3 Drag = Vector3.one;

	SpriteRenderer Spr;
	Transform Trans;
	float Time;

	void Awake()
	{
		Spr = GetComponent<SpriteRenderer>();
		Trans = transform;

		hideFlags = HideFlags.HideInHierarchy;
	}

	void Update()
	{
		Trans.localPosition += Speed * UnityEngine.Time.deltaTime;
		Trans.Rotate(AngleSpeed * UnityEngine.Time.deltaTime);
		// Drag multiplies the velocity each frame, so (1,1,1) leaves it unchanged.
		Speed = Vector3.Scale(Speed + Gravity * UnityEngine.Time.deltaTime, Drag);

		if (UseBounce)
		{
			if (Trans.localPosition.y <= 0 && Speed.y < 0)
			{
				Trans.localPosition = Trans.localPosition.SetY(-0.1f);
				// Flips the vertical speed at half strength.
				Speed = Vector3.Scale(Speed, new Vector3(1, -0.5f, 1));
			}
		}

		// Alpha reaches 1 at three quarters of Life and 0 at Life; e.g. Life 2, Time 1.5 gives 1.
		Spr.color = new Color(1, 1, 1, 4 - 4 * Time / Life);

		if (Time > Life)
			Destroy(gameObject);

		Time += UnityEngine.Time.deltaTime;
	}
}
