/*
 * Credits page that lists cast names beside joke role titles. It fades only the names and roles
 * texts and leaves the dot helper text out of the fade. GenerateTitles builds one title per entry
 * from a role pool. It walks the pool in order and calls Shuffle on it each time the pool runs
 * out. A fixed first title is added when scores are shown, and a fixed last title when negative
 * voice-over is also on.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CreditsCast : CreditsPage
{
    [SerializeField]
    private TMP_Text _namesText;

    [SerializeField]
    private TMP_Text _rolesText;

    [SerializeField]
    private TMP_Text _dotLengthHelper;

    /// <summary>
    /// Starts past the end of the pool, so the first title request resets to 0 and shuffles before
    /// any role is taken. The index persists between calls, so roles do not repeat until the pool
    /// runs out.
    /// </summary>
    private int _rolesIndex = 10000;

    protected override void StoreText()
    {
        _graphics = new TMP_Text[] {_namesText, _rolesText};
    }

    public void UpdateDisplay(List<LeaderboardEntry> entries, bool displayScores)
    {
        _rolesText.text = string.Join("\n", GenerateTitles(entries.Count, displayScores));
        _namesText.text = string.Join("\n", entries.ConvertAll(x => displayScores ? x.player.name + " - " + x.totalScore : x.player.name));
    }

    private List<string> GenerateTitles(int number, bool displayingScores)
    {
        List<string> titles = new List<string>();
                
        if(displayingScores)
        {
            titles.Add("Gana");
        }
        bool negativeVo = SaveDataManager.Instance.GetGameSettings().negativeVo;
        // Reserves the last slot for the fixed closing title. Example: number 4 with both flags
        // gives the opening title, two roles, then the closing title. With number 1, the result
        // still holds both fixed titles, so it has two entries.
        if (negativeVo && displayingScores) number--;
        
        while(titles.Count < number)
        {
            _rolesIndex++;
            if (_rolesIndex >= _roles.Length)
            {
                _rolesIndex = 0;
                _roles.Shuffle();
            }
            titles.Add(_roles[_rolesIndex]);
        }

        if(negativeVo && displayingScores)
        {
            titles.Add("Pierde");
        }

        return titles;
    }

    #region Roles
    private string[] _roles = new string[] { "Hombre con paraguas", "Bebe montado en un perro", "Mujer fea #2", "Hombre pelirrojo", "No se llama", "Perro del terror", "Prisionero apestoso", "Hombre divorciado", "Invitado sensual", "Amigos de Esteban", "Hombre del taxi #2", "Perrito caliente", "Vendedor", "Chico fiestero", "Mujer pedorra #3", "Doble holandesa", "Zombi destacado", "Cliente en pizzeria", "Director de orquesta", "Gran patan", "Cadaver #2", "Hombre de fiesta", "Secretario enfadado", "Caminante por la playa", "Guardia guapo de banco", "Policia de Las Vegas", "Tio aceite", "Asesino robot #4", "Aldeano anciano", "Copiloto", "Dama sensual del almuerzo", "Viejo golfista", "Britanico molesto", "Paramedico", "Fisicoculturista feo", "Hombre del muelle", "Motorista enfadado", "Esteban Quito", "Chico molestoso #3", "Asistente a conciertos", "Hombre con mancha", "Antiguo socorrista", "Chica del palo de pogo", "Espeluznante menor ruso", "Hombre desnudo #2", "Fanatico enloquecido", "Yola Prieto", "Agente sensual del FBI", "2º Soldado zombie", "Obrero polaco", "Entrenador de voleibol", "Bebe gordo #3", "Jefe de grupo", "Tripulante de cabina", "Segunda esposa de Miguelito", "Mujer conmocionada", "Vendedor de zapatos", "Carlos Guzman, Jr.", "Ricky Ricon", "Joven policia", "Francisco \"Pancho\" Villa", "Papasote", "Armando Casas", "Bebe Jordan", "Invitado al banquete", "Elver Galarga", "Peter La Anguila", "Higado graso", "Abeja digital #2", "Chef dormilon", "Hooligan de futbol", "Burro #2", "Dentista borracho", "Reina del baile muerta", "Disenadora de moda atrevida", "Camarero", "Meteorologo cascarrabias", "Triste trabajador de circo", "Musico fracasado", "Mujer alguacil #2", "Hombre #1 en el taller", "Asistente de tacos", "Diplomatico maloliente", "Hombre de hielo", "La novia de Marcos", "Zombie", "Caniche de Roberto", "Mujer maloliente #3", "Mama de Benja", "Limpiacristales #2", "Masticador de chicle", "Chico con mal aliento", "Bombero", "Recaudador de fondos sudoroso", "Doctor de Jaime", "Anunciador en el aerodromo", "Doctor trasero", "Conductor ciego #2", "Conductor de Carlos", "Victima de quemaduras", "Aficionado a carreras de autos" };
    #endregion
}
