using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	// The canvases' raycaster: after the usual hit test, whoever listens to OnRaycast may look at
	// the hits and strike some out (the camera's tutorial restrictions leave only the allowed UI).
	public class GraphicRaycasterEx : GraphicRaycaster
	{
		public static event Action<List<RaycastResult>, PointerEventData> OnRaycast;

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			base.Raycast(eventData, resultAppendList);
			if (OnRaycast != null)
			{
				OnRaycast(resultAppendList, eventData);
			}
		}
	}
}
