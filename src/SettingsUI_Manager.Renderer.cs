using UnityEngine.Rendering.Universal;

public partial class SettingsUI_Manager
{
    // Looked up once for SwitchURPRenderer and ValidateRendererVsVolume; null if the asset has no
    // such field.
    private static readonly System.Reflection.FieldInfo DefaultRendererIndexField =
        typeof(UniversalRenderPipelineAsset).GetField(
            "m_DefaultRendererIndex",
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance
        );

    private void SwitchURPRenderer(bool usePostProcessing)
    {
        if (urpAsset == null) return;

        DefaultRendererIndexField?.SetValue(urpAsset, usePostProcessing ? postProcessingRendererIndex : noPostProcessingRendererIndex);
    }
}
