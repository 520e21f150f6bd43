using System;
using System.Text;

namespace SolroBex.Common.HTTP.Exceptions
{
    public static class ExceptionExtenstions
    {
        /// <summary>
        /// Get message from all inner exceptions.
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <param name="includeStackTrace">True, if it is necessary to include StackTrace in the returned message.</param>
        /// <returns>Exception message</returns>
        public static string GetMessage(this Exception ex, bool includeStackTrace = false)
        {
            if (ex == null)
            {
                return string.Empty;
            }

            var message = new StringBuilder();
            // Walks the InnerException chain, writing one line per exception from outermost to
            // innermost.
            while (ex != null)
            {
                if (includeStackTrace == true)
                {
                    // Exception.ToString already includes inner exceptions, so with stack traces
                    // the inner text appears more than once.
                    message.Append(ex);
                }
                else if (!string.IsNullOrEmpty(ex.Message))
                {
                    message.Append(ex.Message);
                }

                ex = ex.InnerException;
                if (ex != null)
                {
                    message.AppendLine();
                }
            }

            return message.ToString();
        }
    }
}
