/*
 * Declares a subclass of the post-processing stack's effect settings class that adds no members of
 * its own.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace SCPE
{
    public class PostProcessEffectSettings : UnityEngine.Rendering.PostProcessing.PostProcessEffectSettings
    {
    }
}
