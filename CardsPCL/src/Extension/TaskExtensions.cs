/*
 * Lets a caller start a task without awaiting it and still log its failure. Forget passes
 * unfinished or faulted tasks to ForgetAwaited, which awaits them off the captured context and
 * logs any exception.
 */
using System;
using System.Threading.Tasks;
using SolroBex.Common.HTTP.Exceptions;
using Serilog;

namespace CardsPCL.Extension
{
    public static class TaskExtensions
    {
        public static void Forget(this Task task, ILogger logger)
        {
            // A task that already completed without faulting, including a cancelled one, needs no
            // observing and is skipped.
            if (!task.IsCompleted || task.IsFaulted)
            {
                _ = ForgetAwaited(task, logger);
            }
        }

        internal static async Task ForgetAwaited(Task task, ILogger logger = null)
        {
            if (task == null)
            {
                throw new ArgumentNullException(nameof(task));
            }

            try
            {
                await task.ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                logger?.Error(ex.GetMessage(true));
            }
        }
    }
}
