/*
 * Waiting on the frame loop, and reporting exceptions from awaited work.
 */
using System;
using System.Threading.Tasks;
using UnityAsync;
using UnityEngine;

namespace Galnefen
{
	public static class AsyncUtils
	{
		/// <summary>
		/// Resumes once the condition holds; when an owner is given and is destroyed first, the
		/// wait ends with an OperationCanceledException.
		/// </summary>
		public static async Task WaitUntil(Func<bool> condition, UnityEngine.Object owner = null)
		{
			bool hasOwner = !ReferenceEquals(owner, null);
			await Await.Until(() => (hasOwner && owner == null) || condition());
			if(hasOwner && owner == null)
				throw new OperationCanceledException("The owner of the wait was destroyed");
		}

		public static void HandleException(Exception e)
		{
			if(!(e is OperationCanceledException))
				Debug.LogException(e);
		}
	}
}
