/*
 * Swaps one image between show and hide prompt sprites, using a sprite pair for each controller
 * family chosen by GetControllerType.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomCodeShowHideUi : MonoBehaviour
{
    private enum ControllerType
    {
        PS,
        Xbox,
        Switch
    } 
    
    [SerializeField] private Image _image;
    
    [Header("Xbox")]
    [SerializeField] private Sprite _showXbox;
    [SerializeField] private Sprite _hideXbox;
    
    [Header("PS")]
    [SerializeField] private Sprite _showPs;
    [SerializeField] private Sprite _hidePs;
    
    [Header("Switch")]
    [SerializeField] private Sprite _showSwitch;
    [SerializeField] private Sprite _hideSwitch;

    /// <summary>
    /// The room code label calls this while the code is masked, and calls Hide while it is visible.
    /// </summary>
    public void Show()
    {
        switch (GetControllerType())
        {
            case ControllerType.Switch:
                _image.sprite = _showSwitch;
                break;
            case ControllerType.PS:
                _image.sprite = _showPs;
                break;
            case ControllerType.Xbox:
                _image.sprite = _showXbox;
                break;
        }
    }

    public void Hide()
    {
        switch (GetControllerType())
        {
            case ControllerType.Switch:
                _image.sprite = _hideSwitch;
                break;
            case ControllerType.PS:
                _image.sprite = _hidePs;
                break;
            case ControllerType.Xbox:
                _image.sprite = _hideXbox;
                break;
        }
    }

    /// <summary>
    /// Returns Xbox in every case, so Show and Hide only ever apply the Xbox sprite pair.
    /// </summary>
    private ControllerType GetControllerType()
    {
        return ControllerType.Xbox;
    }
}
