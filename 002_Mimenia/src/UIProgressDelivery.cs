using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

// The delivery on its way: what the delivery building's current job brings and the time left,
// kept up to date while open; it closes itself when the job is done.
public class UIProgressDelivery : WindowBase
{
	[SerializeField]
	private Image icon;

	[SerializeField]
	private Text timeText;

	[SerializeField]
	private Image progressBar;

	[SerializeField]
	private Button closeButton;

	private ComponentJobQueueData jobs;

	public override bool Open(EntityBase _entity)
	{
		jobs = _entity != null ? _entity.GetData<ComponentJobQueueData>() : null;
		if (jobs == null || jobs.GetCurrentJob() == null)
		{
			return false;
		}
		if (!IsOpened && !Open())
		{
			return false;
		}
		Refresh();
		return true;
	}

	public override void OnOpen()
	{
		closeButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose()
	{
		closeButton.onClick.RemoveAllListeners();
		base.OnClose();
	}

	private void Update()
	{
		if (IsOpened && !isClosing)
		{
			Refresh();
		}
	}

	private void Refresh()
	{
		EntityJob job = jobs != null ? jobs.GetCurrentJob() : null;
		if (job == null || job.Timer <= 0)
		{
			Close(false);
			return;
		}
		if (icon != null && job.AsItem != null)
		{
			icon.sprite = job.AsItem.icon;
		}
		if (timeText != null)
		{
			timeText.text = job.Timer.SecToTime();
		}
		if (progressBar != null && job.Length > 0)
		{
			progressBar.fillAmount = 1f - (float)job.Timer / job.Length;
		}
	}
}
