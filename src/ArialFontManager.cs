/*
 * Lazily created singleton that hands out Unity's built-in Arial font and creates its own host
 * object on first access.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArialFontManager : MonoBehaviour
{
    private static ArialFontManager _instance;
    public static ArialFontManager Instance
    {
        get
        {
            if (_instance == null)
            {
                var obj = new GameObject();
                obj.transform.name = "ArialFontManager";
                _instance = obj.AddComponent<ArialFontManager>();
            }
            return _instance;
        }
    }

    private Font _arial;

    public Font GetFont()
    {
        if (_arial == null)
        {
            // Loaded on the first request and reused by later calls.
            _arial = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
        }
        return _arial;
    }
}
