using UnityEngine.Rendering.Universal;

public partial class SettingsUI_Manager
{
    private void SwitchURPRenderer(bool usePostProcessing)
    {
        if (urpAsset == null) return;

        // The same non-public field that ValidateRendererVsVolume reads.
        var field = typeof(UniversalRenderPipelineAsset).GetField(
            "m_DefaultRendererIndex",
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance
        );

        field?.SetValue(urpAsset, usePostProcessing ? postProcessingRendererIndex : noPostProcessingRendererIndex);
    }
}
