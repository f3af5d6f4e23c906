// Stand-in for Mono.Android's Java.Lang.Exception: a Java exception, seen by .NET code as an exception.
namespace Java.Lang
{
    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }
}
