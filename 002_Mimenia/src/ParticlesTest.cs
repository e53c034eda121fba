/*
 * Debug keys: 3 and 4 send resource particles for the chosen item, to the HUD or to a world point;
 * 0 wipes saved preferences and reloads scene 0.
 */
using UnityEngine;

public class ParticlesTest : MonoBehaviour
{
	[Id(typeof(ItemDatabase))]
	public int id;

	private int total;

	public int amount = 15;

	public ParticlesTest()
	{
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Alpha3))
		{
			// Arguments run left to right, so the old total goes third and the raised one fourth:
			// from 0 with amount 15, that passes 0 then 15.
			HUD.instance.SetupResourceParticles(this.id, base.transform.position, this.total, this.total += this.amount);
		}
		if (Input.GetKeyDown(KeyCode.Alpha4))
		{
			HUD.instance.SetupResourceParticlesToWorldPoint(this.id, base.transform.position, this.total, this.total += this.amount);
		}
		if (Input.GetKeyDown(KeyCode.Alpha0))
		{
			PlayerPrefs.DeleteAll();
			Application.LoadLevel(0);
		}
	}
}
