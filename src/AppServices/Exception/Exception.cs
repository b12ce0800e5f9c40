namespace Bralerio.AppServices.Exception
{
    /// <summary>
    /// The application exception that the business and data layers raise or wrap other errors in.
    /// </summary>
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }

        public Exception(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
