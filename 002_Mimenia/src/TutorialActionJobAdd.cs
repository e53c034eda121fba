/*
 * For each target with a job queue, optionally queues Job and optionally runs its queued jobs to
 * the end, then completes. Nothing happens when Job is unset. Builders never get the job, and with
 * FreeOnly only entities with no job and no drop do.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;

/// <summary>
/// Добавит производствам работу, и, опционально, сразу выполнит все.
/// </summary>
public class TutorialActionJobAdd : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Entities/JobAdd";

	[Tooltip("Работа, добавляемая на выполнение. Для прикола можно поставить выращивать морковь на лимонном дереве. Можно не указывать.")]
	public ItemData Job;

	[Tooltip("Если true, то работа будет добавлена только производствам без работы и дропа.")]
	public bool FreeOnly = true;

	[Tooltip("Если true, то завершит все выполнеямые работы у сущностей. Совсем все.")]
	public bool InstantFinished = true;

	protected override void Begin()
	{
		if(Job != null)
		{
			foreach(EntityBase e in Owner.Targets)
			{
				ComponentJobQueueData _dataJob = e.GetData<ComponentJobQueueData>();
				if(_dataJob == null)
					continue;
				if(!(e is EntityBuilder) && Job != null)
				{
					if(!FreeOnly || (!_dataJob.GotJob() && !_dataJob.GotDrop()))
					{
						EntityJob lJob = _dataJob.AddJob(Job);
						if(lJob == null)
						{
							// On failure the log names the entity, this action's owner and root,
							// and every target, to help trace the setup.
							string _log = "Error adding job for object " + e.name + " at " + Owner +  ", " + Root + ". Full list: ";
							for(int index = 0; index < Owner.Targets.Count; index++)
							{
								if(index > 0)
									_log += ", ";
								_log += Owner.Targets[index].name;
							}
							Debug.LogError(_log);
						}
					}
				}
				if(InstantFinished)
				while(_dataJob.GetCurrentJob() != null)
				{
					_dataJob.DoCurrentJob();
				}
			}
		}
		// Завершить действие
		Complete();
	}
}
