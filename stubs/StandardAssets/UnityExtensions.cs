// Stand-in for the game's Unity extension library (Transform.Children()), used with no import and imported as
// UnityExtender or UnityExtension.
using UnityEngine;

public static class TransformChildren
{
    public static Transform[] Children(this Transform parent)
    {
        var children = new Transform[parent.childCount];
        for (int i = 0; i < children.Length; i++) children[i] = parent.GetChild(i);
        return children;
    }
}

namespace UnityExtender
{
    public static class Extensions { }
}

namespace UnityExtension
{
    public static class Extensions { }
}
