/*
 * Provides two shared sentinel objects and MonoBehaviour extensions that wrap a routine in a Task.
 * Unity then runs that Task as a coroutine, and the Task is returned through an out parameter.
 */
using System.Collections;
using UnityEngine;

namespace MultiThread 
{
	public static class MultiThreadNinja
	{
		/// <summary>
		/// Plain object instances with no data, so they can only be compared by reference.
		/// </summary>
		public static readonly object JumpToUnity = new object();
		public static readonly object JumpBack = new object();
	}

	public static class ThreadNinjaMonoBehaviourExtensions
	{
		public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task)
		{
			task = new Task(routine);
			return behaviour.StartCoroutine(task);
		}

		public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine)
		{
			// Delegates to the other overload and discards the Task.
			return behaviour.StartCoroutineAsync(routine, out _);
		}
	}
}
