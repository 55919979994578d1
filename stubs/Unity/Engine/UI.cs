// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.CanvasRenderer,
// TMPro.TextMeshProUGUI): plain working replacement for this project's scripts; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public class CanvasRenderer : Component
	{
		float alpha = 1;
		/// <summary>
		/// The alpha only ever holds the value set here and nothing is drawn with it; a new
		/// renderer starts at 1.
		/// </summary>
		public void SetAlpha(float alpha) => this.alpha = alpha;
		public float GetAlpha() => alpha;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase { }

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => calls.Add(call);
		public void RemoveListener(UnityAction call) => calls.Remove(call);
		public void RemoveAllListeners() => calls.Clear();
		/// <summary>
		/// Only listeners added in code are called; Unity's UnityEvent also calls the persistent
		/// listeners set in the Inspector, which this stub does not have.
		/// </summary>
		public void Invoke() { foreach (UnityAction c in calls.ToArray()) c(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => calls.Add(call);
		public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
		public void RemoveAllListeners() => calls.Clear();
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in calls.ToArray()) c(arg0); }
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour
	{
		static EventSystem cur;
		// The scene's EventSystem (one is made when the scene has none).
		public static EventSystem current
		{
			get
			{
				// Unity gives null here when no EventSystem is current; this stub instead takes
				// the first live EventSystem on a non-prefab object, or makes one.
				if (cur == null) cur = EngineHost.objects.Where(g => !g.IsPrefab).SelectMany(g => g.components).OfType<EventSystem>().FirstOrDefault(e => !e.destroyed)
					?? new GameObject("EventSystem").AddComponent<EventSystem>();
				return cur;
			}
			set => cur = value;
		}
		// True while the host's pointer is on a UI element (EngineHost.PointerOverUI).
		public bool IsPointerOverGameObject() => EngineHost.PointerOverUI;
		/// <summary>
		/// The pointer id is ignored, unlike Unity, which answers for that one pointer only.
		/// </summary>
		public bool IsPointerOverGameObject(int pointerId) => EngineHost.PointerOverUI;
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;
		public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
		public RectTransform rectTransform => transform as RectTransform;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		float fill = 1;
		public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		public float minValue = 0, maxValue = 1;
		public bool wholeNumbers;
		float val;
		// Setting a new value clamps it and raises onValueChanged.
		public virtual float value
		{
			get => val;
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers) v = Mathf.Round(v);
				if (v == val) return;
				val = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool on = true;
		public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
	}

	public class InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit = new SubmitEvent();
		string txt = "";
		public string text { get => txt; set { value ??= ""; if (txt == value) return; txt = value; onValueChanged.Invoke(value); } }
	}
}

namespace TMPro
{
	public class TMP_Text : UnityEngine.UI.MaskableGraphic
	{
		public virtual string text { get; set; } = "";
	}

	public class TextMeshProUGUI : TMP_Text { }
}
