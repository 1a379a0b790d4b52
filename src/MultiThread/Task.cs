using System;
using System.Collections;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace MultiThread
{
	/// <summary>
	/// A coroutine whose routine runs on a worker thread from the start. Yielding
	/// MultiThreadNinja.JumpToUnity moves the rest onto the frame loop, JumpBack moves it back to a
	/// worker; while the worker part runs, the Task yields null to the frame loop.
	/// </summary>
	public class Task : IEnumerator
	{
		private readonly IEnumerator routine;
		private volatile bool onWorker;
		private bool started;
		private bool finished;
		private object current;
		private ExceptionDispatchInfo error;

		public Task(IEnumerator routine)
		{
			this.routine = routine;
		}

		public object Current
		{
			get { return current; }
		}

		public bool MoveNext()
		{
			current = null;
			if (!started)
			{
				started = true;
				RunOnWorker();
			}

			if (onWorker)
			{
				return true;
			}

			if (error != null)
			{
				error.Throw();
			}

			while (!finished)
			{
				if (!routine.MoveNext())
				{
					finished = true;
				}
				else if (routine.Current == MultiThreadNinja.JumpBack)
				{
					RunOnWorker();
					return true;
				}
				else if (routine.Current != MultiThreadNinja.JumpToUnity)
				{
					current = routine.Current;
					return true;
				}
			}

			return false;
		}

		private void RunOnWorker()
		{
			onWorker = true;
			ThreadPool.QueueUserWorkItem(_ =>
			{
				try
				{
					while (!finished)
					{
						if (!routine.MoveNext())
						{
							finished = true;
						}
						else if (routine.Current == MultiThreadNinja.JumpToUnity)
						{
							break;
						}
					}
				}
				catch (Exception e)
				{
					error = ExceptionDispatchInfo.Capture(e);
					finished = true;
				}

				onWorker = false;
			});
		}

		public void Reset()
		{
			throw new NotSupportedException();
		}
	}
}
