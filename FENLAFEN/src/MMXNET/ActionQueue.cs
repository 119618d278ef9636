/*
 * Runs queued actions one after another: a new action starts at once when the previous task has
 * finished and is otherwise chained as a continuation, with a semaphore guarding the swap of the
 * tail task.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MMXNET
{ 
    class ActionQueue<T>
    {
        Semaphore accessSemaphore = new Semaphore(1, 1);
        private Task<T> actionTask;
        public Task<T> Queue(Func<T> action)
        {
            accessSemaphore.WaitOne();
            if (actionTask == null || actionTask.IsCompleted)
            {
                actionTask = Task.Run(() => { return action.Invoke(); });
            } else
                actionTask = actionTask.ContinueWith(x=> { return action.Invoke(); });
            var task = actionTask;
            accessSemaphore.Release();

            return task;
        }

        public Task<T> Queue(Task<T> action)
        {
            accessSemaphore.WaitOne();
            if (actionTask == null || actionTask.IsCompleted)
            {
                actionTask = action;
            }
            else
                actionTask = actionTask.ContinueWith(x => { action.Wait();  return action.Result; });
            var task = actionTask;
            accessSemaphore.Release();

            return task;
        }

    }
}
