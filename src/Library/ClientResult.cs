/*
 * Carries the outcome of a client call as a success flag with an error message, and in the generic
 * form also a value. Outside code sets these only through the static factories, because the
 * setters are protected or private.
 */
using System.Net.Http;

namespace PriraTor.Connectors.FentaRen.QuaviZo.Library
{
    public class ClientResult
    {
        public bool Success { get; protected set; }

        public string ErrorMessage { get; protected set; }

        public static ClientResult Ok()
        {
            return new ClientResult() { Success = true };
        }

        public static ClientResult Error(string error_message)
        {
            return new ClientResult() { Success = false, ErrorMessage = error_message };

        }        
        
        /// <summary>
        /// Copies both fields, so passing in a successful result gives a success with no message,
        /// not an error.
        /// </summary>
        public static ClientResult Error(ClientResult error_result)
        {
            return new ClientResult() { Success = error_result.Success, ErrorMessage = error_result.ErrorMessage };

        }

    }

    public class ClientResult<T> : ClientResult
    {
        public T Value { get; private set; }

        public static ClientResult<T> Ok(T value)
        {
            return new ClientResult<T>() { Success = true, Value = value };
        }

        public new static ClientResult<T> Error(string error_message)
        {
            return new ClientResult<T>() { Success = false, ErrorMessage = error_message };

        }

        /// <summary>
        /// Re-types any result, such as a failed ClientResult&lt;int&gt; into a
        /// ClientResult&lt;string&gt;, so errors can pass between calls with different value types.
        /// Value is left at its default.
        /// </summary>
        public new static ClientResult<T> Error(ClientResult error_result)
        {
            return new ClientResult<T>() { Success = error_result.Success, ErrorMessage = error_result.ErrorMessage };

        }

    }
}
