using UnityEngine;

public class XboxUsernameMenuPanel : MonoBehaviour
{
}
