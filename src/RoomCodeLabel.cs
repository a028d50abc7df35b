/*
 * Shows the current Photon room name, or a masked placeholder when the hide-room-code setting is
 * on and the shared hidden flag is set. A controller button or a click toggles that static flag.
 * Every live label is then redrawn through a static callback list, which each label joins in Start
 * and leaves in OnDestroy, so all labels stay in step. A label without an assigned text uses its
 * own text component and adds a prefix to both strings.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class RoomCodeLabel : MonoBehaviour, IPointerClickHandler
{
    public delegate void RoomLabelClickedCallback();
    
    [SerializeField] private TMP_Text _code;
    [SerializeField] private RoomCodeShowHideUi _showHide;

    public static RoomLabelClickedCallback _roomLabelClickedCallbacks;
    public static bool _shouldHideRoomCodeIfEnabled = true;
    /// <summary>
    /// Static so every label shares one time stamp: when several labels see the same press in one
    /// frame, the first toggles and the rest find a difference of 0 and return.
    /// </summary>
    private static float _lastButtonToggle = 0;

    private string _hiddenLabel = "";
    private string _visibleLabel = "";
    private string _labelPrefix = "";

    /// <summary>
    /// Sets hiding back on without redrawing any label.
    /// </summary>
    public static void Reset()
    {
        _shouldHideRoomCodeIfEnabled = true;
    }
    
    private void Start()
    {
        _hiddenLabel = "????";
        _visibleLabel = PhotonNetwork.CurrentRoom != null
            ? $"{PhotonNetwork.CurrentRoom.Name}"
            : "";
        
        if (_code == null)
        {
            _code = GetComponent<TMP_Text>();
            _labelPrefix = "Cod. Sala: ";
            _hiddenLabel = $"Cod. Sala: {_hiddenLabel}";
            _visibleLabel = $"Cod. Sala: {_visibleLabel}";
        }

        UpdateDisplay();
        _roomLabelClickedCallbacks += UpdateDisplay;
    }

    private void OnDestroy()
    {
        _roomLabelClickedCallbacks -= UpdateDisplay;
    }

    private void Update()
    {
        if (InputDeviceManager.Input.GetButtonDown(8))
        {
            float now = Time.time;
            if (Mathf.Abs(now - _lastButtonToggle) < 0.03)
            {
                return;
            }
            
            _lastButtonToggle = now;
            ToggleHide();
        }
    }

    private void OnEnable()
    {
        // OnEnable runs before Start, so on the first enable of a label without an assigned text
        // this returns early and Start builds the strings; later enables refresh the room name
        // with the stored prefix.
        if (_code == null)
        {
            return;
        }

        _visibleLabel = PhotonNetwork.CurrentRoom != null
            ? $"{_labelPrefix}{PhotonNetwork.CurrentRoom.Name}"
            : _labelPrefix;
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        bool canHide = SaveDataManager.Instance.GetGameSettings().hideRoomCode;
        if (_showHide != null)
        {
            _showHide.gameObject.SetActive(canHide);
        }
        
        if (canHide && _shouldHideRoomCodeIfEnabled)
        {
            _code.text = _hiddenLabel;
            if (_showHide != null)
            {
                _showHide.Show();
            }
        }
        else
        {
            _code.text = _visibleLabel;
            if (_showHide != null)
            {
                _showHide.Hide();
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ToggleHide();
    }
    
    private void ToggleHide()
    {
        if (!SaveDataManager.Instance.GetGameSettings().hideRoomCode)
        {
            return;
        }
        
        AudioManager.Instance.PlayUiSfx(AudioManager.UiSfx.MenuSelect, 1f);
        _shouldHideRoomCodeIfEnabled = !_shouldHideRoomCodeIfEnabled;
        _roomLabelClickedCallbacks?.Invoke(); 
    }
}
