// Stands in for U3D.Threading (Dispatcher and its Task: Run, WhenAll, ContinueWith, ContinueInMainThreadWith) on System.Threading.Tasks; main-thread work goes to UnityEngine.Host.MainThread, which the frame loop pumps.
using System;
using System.Linq;
using UnityEngine;

namespace U3D.Threading
{
	public static class Dispatcher
	{
		// Nothing to set up: the main-thread queue is the host's (Host.MainThread), pumped at the
		// start of every frame.
		public static void Initialize()
		{
		}
	}
}

namespace U3D.Threading.Tasks
{
	// A unit of work on the thread pool. Continuations run whether the task before them succeeded
	// or failed; a failure is logged.
	public class Task
	{
		readonly System.Threading.Tasks.Task task;

		Task(System.Threading.Tasks.Task task)
		{
			this.task = task;
		}

		public static Task Run(Action action)
		{
			return new Task(System.Threading.Tasks.Task.Run(() => Execute(action)));
		}

		public static Task WhenAll(params Task[] tasks)
		{
			return new Task(System.Threading.Tasks.Task.WhenAll(tasks.Select(t => t.task)).ContinueWith(t => { }));
		}

		public Task ContinueWith(Action<Task> action)
		{
			return new Task(task.ContinueWith(t => Execute(() => action(this))));
		}

		// Runs the continuation on the main thread, in the frame after this task ends.
		public Task ContinueInMainThreadWith(Action<Task> action)
		{
			System.Threading.Tasks.TaskCompletionSource<bool> done = new System.Threading.Tasks.TaskCompletionSource<bool>();
			task.ContinueWith(t => Host.MainThread.Enqueue(() =>
			{
				Execute(() => action(this));
				done.SetResult(true);
			}));
			return new Task(done.Task);
		}

		static void Execute(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
			}
		}
	}
}
