// Stands in for the Unity engine: its own part, which no script holds. One Step is one frame:
// Start before a component's first Update, Update, coroutines, OnPostRender, OnGUI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly HashSet<Component> started = new HashSet<Component>();
		private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		public static int FrameCount { get; private set; }

		/// <summary>
		/// Drops every game object and coroutine, so that a new scene can be built.
		/// </summary>
		public static void Clear()
		{
			gameObjects.Clear();
			coroutines.Clear();
			started.Clear();
		}

		/// <summary>
		/// Calls the method of that name, private ones too, as Unity finds them.
		/// </summary>
		internal static void Send(Component component, string message)
		{
			Type type = component.GetType();
			string key = type.FullName + "." + message;
			MethodInfo method;
			if (!methods.TryGetValue(key, out method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
				{
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				methods[key] = method;
			}
			if (method == null)
				return;
			try
			{
				method.Invoke(component, null);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public static void Step(float deltaTime)
		{
			FrameCount++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			GL.vertices.Clear();
			GUI.BeginFrame();

			List<Component> all = new List<Component>();
			foreach (GameObject go in gameObjects.ToArray())
			{
				all.AddRange(go.components);
			}

			foreach (Component c in all)
			{
				if (isEnabled(c) && started.Add(c))
					Send(c, "Start");
			}
			foreach (Component c in all)
			{
				if (isEnabled(c))
					Send(c, "Update");
			}
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.frame < FrameCount && Time.time >= co.resumeAt)
					resume(co);
			}
			foreach (Component c in all)
			{
				if (isEnabled(c))
					Send(c, "OnPostRender");
			}
			foreach (Component c in all)
			{
				if (isEnabled(c))
					Send(c, "OnGUI");
			}

			GUILayout.clicked = null;
			Input.EndFrame();
		}

		private static bool isEnabled(Component c)
		{
			Behaviour b = c as Behaviour;
			return b == null || b.enabled;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { routine = routine, owner = owner };
			resume(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			coroutines.RemoveAll(co => co.owner == owner);
		}

		/// <summary>
		/// Runs to the next yield: null waits for the next frame, WaitForSeconds until Time.time
		/// has passed it.
		/// </summary>
		private static void resume(Coroutine co)
		{
			coroutines.Remove(co);
			if (!co.routine.MoveNext())
				return;
			co.frame = FrameCount;
			WaitForSeconds wait = co.routine.Current as WaitForSeconds;
			co.resumeAt = wait == null ? 0 : Time.time + wait.seconds;
			coroutines.Add(co);
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}
}
