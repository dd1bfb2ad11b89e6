// Stand-ins for small outside pieces: UnbiasedTime (an asset-store clock plugin; here the machine's clock),
// Unity Standard Assets' MotionBlur image effect, the Bevel UI text effect, and the namespaces that the game
// names only in using lines (SimpleJSON, AssemblyCSharp, UnityEngine.Audio, UnityEngine.Rendering).
using System;
using UnityEngine;

public class UnbiasedTime
{
    static readonly UnbiasedTime s_instance = new UnbiasedTime();
    public static UnbiasedTime Instance { get { return s_instance; } }
    public DateTime Now() { return DateTime.Now; }
}

/// <summary>A text effect; drawing only, it keeps its colours.</summary>
public class Bevel : Behaviour
{
    public Color highlightColor { get; set; } = Color.white;
    public Color shadowColor { get; set; } = Color.black;
}

namespace UnityStandardAssets.ImageEffects
{
    public class MotionBlur : Behaviour
    {
        public float blurAmount { get; set; } = 0.8f;
    }
}

namespace SimpleJSON { internal static class NamespaceMarker { } }
namespace AssemblyCSharp { internal static class NamespaceMarker { } }
namespace UnityEngine.Audio { internal static class NamespaceMarker { } }
namespace UnityEngine.Rendering { internal static class NamespaceMarker { } }
