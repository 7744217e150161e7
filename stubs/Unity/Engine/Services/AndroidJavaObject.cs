// Stand-in for Unity's UnityEngine.AndroidJavaObject (not the real engine): there is no Java side here, so every call fails.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public void Call(string methodName, params object[] args) => throw new NotSupportedException("No Java bridge: " + methodName);
		public T Call<T>(string methodName, params object[] args) => throw new NotSupportedException("No Java bridge: " + methodName);
	}
}
