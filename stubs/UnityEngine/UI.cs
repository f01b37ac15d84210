// Stand-in for Unity's uGUI text (namespace UnityEngine.UI): a plain data holder; nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }
}
