// Stands in for the Unity engine's bridge to Java, here for the ad plugin: a call is recorded and
// printed, and no ad is shown.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		/// <summary>
		/// Every call made, as "method(arg, ...)".
		/// </summary>
		public static readonly List<string> Calls = new List<string>();

		protected readonly string javaName;

		public AndroidJavaObject(string javaName)
		{
			this.javaName = javaName;
		}

		public void Call(string methodName, params object[] args)
		{
			List<string> texts = new List<string>();
			foreach (object arg in args)
			{
				texts.Add(arg is string[] ? "[" + string.Join(", ", (string[])arg) + "]" : arg.ToString());
			}
			string call = methodName + "(" + string.Join(", ", texts) + ")";
			Calls.Add(call);
			Debug.Log("Java " + javaName + "." + call);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			return (T)(object)new AndroidJavaObject(javaName + "." + fieldName);
		}
	}
}
