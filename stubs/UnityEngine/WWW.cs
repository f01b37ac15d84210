// Temporary: replaced by the web request stand-in.
namespace UnityEngine
{
    public class WWW { public bool isDone; }
}
