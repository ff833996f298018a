/*
 * Pairs a readable error message with the exception that caused it.
 */
using System;

namespace Lorlaren.SharedUI.Blazor.Interfaces
{
    public class ApplicationErrorArgs
    {
        public string Message { get; set; }
        public Exception Exception { get; set; }
    }
}
