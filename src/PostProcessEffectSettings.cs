using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace SCPE
{
    /// <summary>
    /// ScriptableObject base, so derived settings can be saved as project assets.
    /// </summary>
    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new() { value = true };

        public PostProcessEffectSettings()
        {
        }

        public virtual bool IsEnabledAndSupported(PostProcessRenderContext context)
        {
            return enabled.value;
        }
    }
}
