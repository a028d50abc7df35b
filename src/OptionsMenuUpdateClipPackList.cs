/*
 * Lists the workshop items the user has created, sorted by title and paged like the clip pack
 * selector, and opens the update panel for whichever entry is pressed. PrepareForOpening first
 * hides every control. It then either shows the empty state and stops, or shows the back button,
 * lays out the pages and fills the current one. Unlike the selector, there is no built-in entry
 * and the toggles act as plain buttons.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenuUpdateClipPackList : OptionsSubMenu
{
    [SerializeField] private TMP_Text _noPacksHeader;
    [SerializeField] private GameObject _nextButton;
    [SerializeField] private RectTransform _backButton;
    [SerializeField] private GameObject _noClipsBackButton;
    [SerializeField] private MenuButtonToggle _lastToggle;
    [SerializeField] private OptionsMenu _optionsMenu;
    [SerializeField] private OptionsMenuUpdateClipPack _updateClipPackMenu;
    private int _page;
    private List<MenuButtonToggle> _clipPackButtons = new List<MenuButtonToggle>();
    private List<MenuButtonToggle> _packToggles;
    private List<SteamWorkshopManager.CreatedWorkshopItem> _options = new List<SteamWorkshopManager.CreatedWorkshopItem>();
    private bool _singlePage;
    private int _currentNextIndex;

    public override void SetHeaderColor(Color c)
    {
        base.SetHeaderColor(c);
        _noPacksHeader.color = c;
    }

    public override void PrepareForOpening(int selected = 0)
    {
        base.PrepareForOpening(selected);
        _page = 1;
        // Toggles are collected including inactive ones, so hidden slots from an earlier opening
        // are reused.
        _packToggles = GetComponentsInChildren<MenuButtonToggle>(true).ToList();
        _options = SteamWorkshopManager.Instance.GetCreatedWorkshopItems();
        _nextButton.gameObject.SetActive(false);
        _backButton.gameObject.SetActive(false);
        _noClipsBackButton.gameObject.SetActive(false);
        _noPacksHeader.gameObject.SetActive(false);
        for (var i = 0; i < _packToggles.Count; i++)
        {
            var button = _packToggles[i];
            button.gameObject.SetActive(false);
        }

        // With nothing created, only the header and its back button are shown. StoreButtons still
        // runs, so the menu group works from that reduced set.
        if (_options.Count == 0)
        {
            _noPacksHeader.gameObject.SetActive(true);
            _noClipsBackButton.gameObject.SetActive(true);
            _menuGroup.StoreButtons(true);
            return;
        }
        
        _backButton.gameObject.SetActive(true);
        _options = _options.OrderBy(x => x.title).ToList();
        // Same paging rule as the selector: up to nine entries on one page, otherwise the last
        // toggle gives way to the next button and pages hold eight.
        _singlePage = _options.Count <= 9;
        if (!_singlePage)
        {
            _nextButton.SetActive(true);
            _packToggles.Remove(_lastToggle);
            _lastToggle.gameObject.SetActive(false);
            _backButton.anchoredPosition = new Vector2(_backButton.anchoredPosition.x, -520);
        }
        
        SetupCurrentPage();
    }

    public void NextPage()
    {
        _page++;
        SetupCurrentPage();
        _menuGroup.UpdateSelected(_currentNextIndex);
    }

    private void SetupCurrentPage()
    {
        // Pages start at multiples of eight. Paging past the end wraps to page 1, and the Count
        // check prevents endless recursion on an empty list.
        var firstIndex = 8 * (_page - 1);
        if (firstIndex >= _options.Count && _options.Count != 0)
        {
            _page = 1;
            SetupCurrentPage();
            return;
        }

        for (var i = 0; i < _packToggles.Count; i++)
        {
            var button = _packToggles[i];
            var index = i + firstIndex;
            if (index >= _options.Count)
            {
                button.gameObject.SetActive(false);
                continue;
            }
            
            // On a single page the back button ends up under the last shown toggle (y = 120 - 80 *
            // i). Otherwise the slot after the last shown toggle is remembered for NextPage to
            // select.
            if (_singlePage)
            {
                _backButton.anchoredPosition = new Vector2(_backButton.anchoredPosition.x, 120 -(80 * i));
            }
            else
            {
                _currentNextIndex = i + 1;
            }
            
            button.gameObject.SetActive(true);
            button.SetTitleText(_options[index].title);
            // The callback ignores the toggle's value: any change hands the captured item to the
            // update panel and asks the options menu to show it. index is declared inside the
            // loop, so each callback keeps its own entry.
            button.SetOnValueChanged((value) =>
            {
                _updateClipPackMenu.SetWorkshopItem(_options[index]);
                _optionsMenu.ShowUpdateClipPackMenu();
            });
        }
        _menuGroup.StoreButtons(true);
    }
} 
