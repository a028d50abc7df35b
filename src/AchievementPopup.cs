/*
 * Queues unlocked achievements and shows them one at a time in a popup that slides up from below,
 * holds for two seconds and slides back down. AchievementUnlocked appends to the queue and starts
 * the display coroutine only when none is running. That coroutine loops until the queue is empty,
 * so unlocks that arrive mid-display are picked up by the same loop. The static name and
 * description lookups return Spanish text for each achievement, and the achievement list uses them
 * too.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementPopup : Singleton<AchievementPopup>
{
    /// <summary>
    /// Duration in seconds of each slide, in or out, measured in unscaled time.
    /// </summary>
    private const float _animationTime = 0.5f;
    [SerializeField] private RectTransform _popup;
    [SerializeField] private Image _image;
    [SerializeField] private TMP_Text _titleText;
    [SerializeField] private TMP_Text _descriptionText;
    [SerializeField] private AnimationCurve _popupCurve;
    [SerializeField] private AnimationCurve _returnCurve;

    /// <summary>
    /// Anchored positions for the hidden and shown popup; only y differs, so the popup moves
    /// vertically by 298 units (from -250 to 48).
    /// </summary>
    private Vector2 _offScreen = new Vector2(-50, -250);
    private Vector2 _onScreen = new Vector2(-50, 48);
    /// <summary>
    /// True while DisplayPopup runs; it stops a second coroutine from starting and animating the
    /// same popup at the same time.
    /// </summary>
    private bool _displaying;
    /// <summary>
    /// First-in, first-out queue; the head is the achievement on screen and is removed only after
    /// it has slid away.
    /// </summary>
    private List<Achievement> _toDisplay = new List<Achievement>();

    private void Awake()
    {
        // Starts hidden so the first slide-in begins below the visible area.
        _popup.anchoredPosition = _offScreen;
    }

    private void UpdatePopupDisplay(Achievement achievement)
    {
        _titleText.text = GetAchievementDisplayName(achievement);
        _descriptionText.text = GetAchievementDescription(achievement);
        // Uses the unlocked icon, which is null if the icon holder has no entry for this
        // achievement.
        _image.sprite = AchievementIconHolder.Instance.GetUnlockedImage(achievement);
        _popup.gameObject.SetActive(true);
    }

    public void AchievementUnlocked(Achievement achievement)
    {
        _toDisplay.Add(achievement);
        // If a display is already in progress, the new entry is only queued and the running loop
        // shows it.
        if (!_displaying)
        {
            StartCoroutine(DisplayPopup());
        }
    }

    private IEnumerator DisplayPopup()
    {
        _displaying = true;
        // Checked again after each item, so achievements queued while the previous one was showing
        // are displayed without starting a new coroutine.
        while (_toDisplay.Count > 0)
        {
            UpdatePopupDisplay(_toDisplay[0]);
            // Each phase is awaited through a nested coroutine, so slide-in, hold and slide-out
            // run strictly in sequence.
            yield return StartCoroutine(AnimatePopup(_offScreen, _onScreen, _popupCurve));
            yield return Yielders.GetRealtime(2f);
            yield return StartCoroutine(AnimatePopup(_onScreen, _offScreen, _returnCurve));

            // Removed only after the slide-out, so the head stays the item being shown while it
            // animates.
            _toDisplay.RemoveAt(0);
            if (_toDisplay.Count > 0)
            {
                // A one-second gap separates consecutive popups; it is skipped after the last one,
                // so _displaying clears straight away.
                yield return Yielders.GetRealtime(1f);
            }
        }

        // Cleared only once the queue is empty, which lets the next AchievementUnlocked call start
        // a fresh coroutine.
        _displaying = false;
    }

    private IEnumerator AnimatePopup(Vector2 start, Vector2 end, AnimationCurve curve)
    {
        // Progress is elapsed / 0.5: at 60 frames per second elapsed grows by about 0.0167 per
        // frame, so a slide takes about 30 frames.
        var elapsed = 0f;
        // Because the test is <= and elapsed is incremented before use, the final frame passes a
        // fraction slightly above 1, e.g. 0.51 / 0.5 = 1.02, to Extensions.Lerp.
        while (elapsed <= _animationTime)
        {
            // Unscaled delta time keeps the slide moving when Time.timeScale is 0.
            elapsed += Time.unscaledDeltaTime;
            _popup.anchoredPosition = Extensions.Lerp(curve, start, end, elapsed / _animationTime);
            yield return null;
        }
    }

    /// <summary>
    /// Maps each achievement to its Spanish display title; any value without a case returns an
    /// empty string.
    /// </summary>
    public static string GetAchievementDisplayName(Achievement achievement)
    {
        switch (achievement)
        {
            case Achievement.SUBMIT_FIRST_DUB:
                return "Y estamos rodando";
            case Achievement.COMPLETED_FIRST_GAME:
                return "Corte";
            case Achievement.NO_VOTES:
                return "Desairado";
            case Achievement.ALL_VOTES:
                return "Brindis por la ciudad";
            case Achievement.WIN_EVERY_ROUND:
                return "Querido Hollywood";
            case Achievement.WIN_ROUND_LONG_RESPONSE:
                return "Autor";
            case Achievement.ONE_WORD_WINNER:
                return "Lema";
            case Achievement.INLINE_SFX:
                return "Artista de Foley";
            case Achievement.MAX_PLAYERS:
                return "Casa llena";
            case Achievement.MAX_AUDIENCE:
                return "Exito de taquilla";
            case Achievement.MAX_ROUNDS:
                return "Jugador contratado";
            case Achievement.QUICK_DUB_RESPONSE:
                return "Apuro";
            case Achievement.LAST_SECOND_RESPONSE:
                return "Muerdeunas";
            case Achievement.WIN_3_GAMES_IN_ROW:
                return "Escapada";
            case Achievement.BAD_WORD_FILTER:
                return "Trapeador";
            case Achievement.NO_VOTES_ALL_GAME:
                return "Lista negra";
            case Achievement.MULTIPLE_PEOPLE_SAME_RESPONSE:
                return "Doppelganger";
            case Achievement.EVERY_WORD_STARTS_SAME_LETTER:
                return "Sala de arte";
            case Achievement.WIN_MULTIPLE_ROUNDS_SAME_RESPONSE:
                return "Un solo exito";
            case Achievement.WIN_ROUND_TIE:
                return "Segundo platano";
            case Achievement.WIN_GAME_BY_2X:
                return "Robaescenas";
            case Achievement.WORST_TO_FIRST:
                return "El chico que vuelve";
            case Achievement.COMPLETED_8_GAMES:
                return "Super 8";
            case Achievement.COMPLETED_16_GAMES:
                return "16mm";
            case Achievement.COMPLETED_35_GAMES:
                return "35mm";
            case Achievement.COMPLETED_70_GAMES:
                return "Technirama";
            case Achievement.SAME_PLAYERS_2_GAMES:
                return "Cameo";
            case Achievement.SAME_PLAYERS_5_GAMES:
                return "Colectivo";
            case Achievement.SAME_PLAYERS_10_GAMES:
                return "Pandilla de ratas";
            case Achievement.USE_DEVS_NAME:
                return "Pelicula biografica";
        }

        return "";
    }

    /// <summary>
    /// Spanish description for each achievement, with the same cases as GetAchievementDisplayName;
    /// unlisted values return an empty string.
    /// </summary>
    public static string GetAchievementDescription(Achievement achievement)
    {
        switch (achievement)
        {
            case Achievement.SUBMIT_FIRST_DUB:
                return "Envia tu primer doblaje";
            case Achievement.COMPLETED_FIRST_GAME:
                return "Termina tu primera partida";
            case Achievement.NO_VOTES:
                return "No recibas ningun voto en una ronda";
            case Achievement.ALL_VOTES:
                return "Recibe todos los votos de una ronda";
            case Achievement.WIN_EVERY_ROUND:
                return "Gana todas las rondas de una partida";
            case Achievement.WIN_ROUND_LONG_RESPONSE:
                return "Gana una ronda con un doblaje de al menos 90 caracteres";
            case Achievement.ONE_WORD_WINNER:
                return "Gana una ronda con una respuesta de una palabra";
            case Achievement.INLINE_SFX:
                return "Usa un efecto de sonido en tu doblaje";
            case Achievement.MAX_PLAYERS:
                return "Juega una partida con el maximo de jugadores";
            case Achievement.MAX_AUDIENCE:
                return "Juega una partida con el maximo de publico";
            case Achievement.MAX_ROUNDS:
                return "Completa una partida con el maximo numero de rondas";
            case Achievement.QUICK_DUB_RESPONSE:
                return "Envia un doblaje en 5 segundos";
            case Achievement.LAST_SECOND_RESPONSE:
                return "Envia un doblaje en el ultimo segundo";
            case Achievement.WIN_3_GAMES_IN_ROW:
                return "Gana 3 partidas consecutivas";
            case Achievement.BAD_WORD_FILTER:
                return "Juega una partida con el filtro de palabrotas activado";
            case Achievement.NO_VOTES_ALL_GAME:
                return "No recibas votos en toda una partida";
            case Achievement.MULTIPLE_PEOPLE_SAME_RESPONSE:
                return "Varias personas envian el mismo doblaje";
            case Achievement.EVERY_WORD_STARTS_SAME_LETTER:
                return "Envia un doblaje en el que todas las palabras empiecen por la misma letra";
            case Achievement.WIN_MULTIPLE_ROUNDS_SAME_RESPONSE:
                return "Gana varias rondas de una partida con el mismo doblaje";
            case Achievement.WIN_ROUND_TIE:
                return "Empata con el puntaje mas alto en una ronda";
            case Achievement.WIN_GAME_BY_2X:
                return "Gana una partida con el doble de puntos que el segundo lugar";
            case Achievement.WORST_TO_FIRST:
                return "Gana una partida tras estar en ultimo lugar al comienzo de la ultima ronda";
            case Achievement.COMPLETED_8_GAMES:
                return "Juega 8 partidas";
            case Achievement.COMPLETED_16_GAMES:
                return "Juega 16 partidas";
            case Achievement.COMPLETED_35_GAMES:
                return "Juega 35 partidas";
            case Achievement.COMPLETED_70_GAMES:
                return "Juega 70 partidas";
            case Achievement.SAME_PLAYERS_2_GAMES:
                return "Juega dos partidas consecutivas con los mismos jugadores";
            case Achievement.SAME_PLAYERS_5_GAMES:
                return "Juega cinco partidas consecutivas con los mismos jugadores";
            case Achievement.SAME_PLAYERS_10_GAMES:
                return "Juega diez partidas consecutivas con los mismos jugadores";
            case Achievement.USE_DEVS_NAME:
                return "Usa el nombre de un desarrollador en una respuesta";
        }

        return "";
    }
}
