// Stands in for the Unity engine: objects, game objects and their components.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideAndDontSave = 61
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute
	{
	}

	public class Object
	{
		public string name { get; set; }
		public HideFlags hideFlags { get; set; }

		public static implicit operator bool(Object o)
		{
			return o != null;
		}
	}

	public class ScriptableObject : Object
	{
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		/// <summary>
		/// The old shortcut to the AudioSource beside this component.
		/// </summary>
		public AudioSource audio
		{
			get { return GetComponent<AudioSource>(); }
		}
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;

		/// <summary>
		/// A change calls OnEnable or OnDisable, as in Unity.
		/// </summary>
		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
					return;
				isEnabled = value;
				Engine.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this);
		}
	}

	public class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal int frame;
		internal float resumeAt;
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			Engine.gameObjects.Add(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			return AddComponent<T>(null);
		}

		/// <summary>
		/// As a scene loads a component: the inspector values are set, then Awake and OnEnable run.
		/// </summary>
		public T AddComponent<T>(Action<T> inspector) where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			component.name = name;
			if (inspector != null)
				inspector(component);
			components.Add(component);
			Engine.Send(component, "Awake");
			Engine.Send(component, "OnEnable");
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in components)
			{
				if (c is T)
					return (T)c;
			}
			return null;
		}
	}
}
