/*
 * Shows a paged list of toggles for turning clip packs on or off: the built-in pack plus every
 * installed workshop item, sorted by title. Each toggle reads and edits the disabledClipPacks
 * collection in the game settings. CheckAllDisabled stops the last enabled pack from being
 * switched off. PrepareForOpening must run before paging, because it collects the toggles, builds
 * _options and chooses the single-page or multi-page layout that SetupCurrentPage relies on.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenuSelectClipPacks : OptionsSubMenu
{
    [SerializeField] private TMP_Text _noPacksHeader;
    [SerializeField] private GameObject _nextButton;
    [SerializeField] private RectTransform _backButton;
    [SerializeField] private GameObject _noClipsBackButton;
    [SerializeField] private GameObject _viewSteamWorkshopButton;
    [SerializeField] private MenuButtonToggle _lastToggle;
    private int _page;
    private List<MenuButtonToggle> _clipPackButtons = new List<MenuButtonToggle>();
    private List<MenuButtonToggle> _packToggles;
    private List<ClipPackOption> _options = new List<ClipPackOption>();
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
        _packToggles = GetComponentsInChildren<MenuButtonToggle>(true).ToList();
        _options = SteamWorkshopManager.Instance.GetInstalledWorkshipItems().OrderBy(x => x.m_rgchTitle)
            .Select(x => new ClipPackOption { id = x.m_nPublishedFileId.ToString(), display = x.m_rgchTitle }).ToList();
        // The built-in entry is inserted after sorting, so it always sits at index 0. That is slot
        // 0 on page 1, the toggle CheckAllDisabled updates.
        _options.Insert(0, new ClipPackOption { id = "default", display = "Clips del juego" });
        // If only the built-in entry exists, nothing is installed. In that case the empty-state
        // header, its back button and the workshop button replace the usual back button.
        var noPacks = _options.Count == 1;
        _noPacksHeader.gameObject.SetActive(noPacks);
        _noClipsBackButton.SetActive(noPacks);
        _viewSteamWorkshopButton.SetActive(noPacks);
        _backButton.gameObject.SetActive(!noPacks);
        // Up to nine entries fit on one page using every toggle. Beyond that the last toggle is
        // dropped to make room for the next button, so each page holds eight entries.
        _singlePage = _options.Count <= 9;
        _nextButton.SetActive(!_singlePage);
        if (!_singlePage)
        {
            _packToggles.Remove(_lastToggle);
            _lastToggle.gameObject.SetActive(false);
            _backButton.anchoredPosition = new Vector2(_backButton.anchoredPosition.x, -520);
        }

        SetupCurrentPage();
    }

    /// <summary>
    /// If no installed item remains enabled and the built-in pack is disabled, the built-in pack is
    /// re-enabled, so at least one pack stays on. This includes the case of no installed items,
    /// where allDisabled stays true. The toggle on screen is only updated when page 1, where the
    /// built-in entry shows, is current.
    /// </summary>
    private void CheckAllDisabled()
    {
        var installedItems = SteamWorkshopManager.Instance.GetInstalledWorkshipItems();
        var allDisabled = true;
        for (var index = 0; index < installedItems.Count; index++)
        {
            var item = installedItems[index];
            if (!SaveDataManager.Instance.GetGameSettings().disabledClipPacks.Contains(item.m_nPublishedFileId.ToString()))
            {
                allDisabled = false;
                break;
            }
        }

        if (allDisabled && SaveDataManager.Instance.GetGameSettings().disabledClipPacks.Contains("default"))
        {
            SaveDataManager.Instance.GetGameSettings().disabledClipPacks.Remove("default");
            if (_page == 1)
            {
                _packToggles[0].SetValue(true);
            }
        }
    }

    public void NextPage()
    {
        _page++;
        SetupCurrentPage();
        _menuGroup.UpdateSelected(_currentNextIndex);
    }

    private void SetupCurrentPage()
    {
        // Pages start at multiples of eight; page 3, for example, starts at entry 16. Paging past
        // the end wraps to page 1 through a single recursive call. The Count check keeps an empty
        // list from recursing forever, since its page 1 would also start at or past the end.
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
            
            // On a single page, each pass moves the back button, so it ends up under the last
            // shown toggle. With three entries the final pass sets y = 120 - 80 * 2 = -40. On
            // multiple pages, the slot one past the last shown toggle is recorded for NextPage to
            // select.
            if (_singlePage)
            {
                _backButton.anchoredPosition = new Vector2(_backButton.anchoredPosition.x, 120 -(80 * i));
            }
            else
            {
                _currentNextIndex = i + 1;
            }
            
            button.SetValue(!SaveDataManager.Instance.GetGameSettings().disabledClipPacks.Contains(_options[index].id));
            button.gameObject.SetActive(true);
            button.SetTitleText(_options[index].display);
            // index is declared inside the loop, so each callback captures its own entry. Turning
            // a toggle on removes that pack's id from the disabled list and turning it off adds
            // the id, then the all-disabled check runs.
            button.SetOnValueChanged((value) =>
            {
                if (value)
                {
                    SaveDataManager.Instance.GetGameSettings().disabledClipPacks.Remove(_options[index].id);
                }
                else
                {
                    SaveDataManager.Instance.GetGameSettings().disabledClipPacks.Add(_options[index].id);
                }

                CheckAllDisabled();
            });
        }
        _menuGroup.StoreButtons(true);
    }
} 
