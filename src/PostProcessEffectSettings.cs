using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace SCPE
{
    /// <summary>
    /// ScriptableObject base, so derived settings can be saved as project assets.
    /// </summary>
    public class PostProcessEffectSettings : ScriptableObject
    {
        public PostProcessEffectSettings()
        {
        }
    }
}
