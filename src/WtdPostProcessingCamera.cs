using UnityEngine;

public class WtdPostProcessingCamera : Singleton<WtdPostProcessingCamera>
{
    [SerializeField] private float _creditsSaturation = -100f;
    [SerializeField] private float _creditsVignette = 0.45f;

    private float _saturation;
    private float _vignette;

    public void Reset()
    {
        _saturation = 0f;
        _vignette = 0f;
    }

    public void ResetSaturation()
    {
        _saturation = 0f;
    }

    public void SetCreditsEffects()
    {
        _saturation = _creditsSaturation;
        _vignette = _creditsVignette;
    }
}
