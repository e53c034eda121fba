using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	// A layout group that keeps its elements for reuse: getElement hands out element i, making new
	// ones from the template as needed; Clear hides them all and they are handed out again later.
	public class GroupLayoutPool : MonoBehaviour
	{
		// The element copied for new ones; without it, the first child element is the template.
		[SerializeField]
		private LayoutElement prefab;

		private readonly List<LayoutElement> elements = new List<LayoutElement>();

		// The elements in use: 0 .. used-1.
		private int used;

		private bool collected;

		// Element _index; beyond the ones in use it is made when _create, otherwise null.
		public LayoutElement getElement(int _index, bool _create = true, bool _active = true)
		{
			Collect();
			if (_index < 0)
			{
				return null;
			}
			if (_index >= used)
			{
				if (!_create)
				{
					return null;
				}
				while (used <= _index)
				{
					if (used >= elements.Count)
					{
						LayoutElement template = prefab != null ? prefab : (elements.Count > 0 ? elements[0] : null);
						if (template == null)
						{
							return null;
						}
						LayoutElement created = Instantiate(template, transform);
						elements.Add(created);
					}
					used++;
				}
			}
			LayoutElement element = elements[_index];
			element.gameObject.SetActive(_active);
			return element;
		}

		// The component T of each element the group holds, in order; all of them come into use.
		public List<T> PopulateTexts<T>() where T : Component
		{
			Collect();
			while (used < elements.Count)
				getElement(used);
			var result = new List<T>();
			for (int i = 0; i < used; i++)
			{
				T component = elements[i].GetComponent<T>();
				if (component != null)
				{
					result.Add(component);
				}
			}
			return result;
		}

		// The place of an element the group handed out; -1 for another one.
		public int IndexOf(LayoutElement _element)
		{
			Collect();
			return elements.IndexOf(_element);
		}

		public int Count
		{
			get { return used; }
		}

		public void Clear()
		{
			Collect();
			for (int i = 0; i < elements.Count; i++)
			{
				if (elements[i] != null)
				{
					elements[i].gameObject.SetActive(false);
				}
			}
			used = 0;
		}

		// The elements the scene already holds under the group are the pool's first ones.
		private void Collect()
		{
			if (collected)
			{
				return;
			}
			collected = true;
			foreach (Transform child in transform)
			{
				LayoutElement element = child.GetComponent<LayoutElement>();
				if (element != null && element != prefab)
				{
					elements.Add(element);
					element.gameObject.SetActive(false);
				}
			}
		}
	}
}
