/*
 * Reads menu input from Rewired player 0 through fixed action ids.
 */
using Rewired;

public static class InputDeviceManager
{
    public const int MENU_BACK = 0;
    public const int MENU_SELECT = 1;
    public const int MENU_UP = 2;
    public const int MENU_DOWN = 3;
    public const int MENU_LEFT = 4;
    public const int MENU_RIGHT = 5;

    /// <summary>
    /// GetAnyButton checks action ids 0 through 8, which includes the pause action 7 used
    /// elsewhere.
    /// </summary>
    private const int ACTION_COUNT = 9;

    /// <summary>
    /// Looked up again on every access.
    /// </summary>
    public static Player Input => ReInput.players.GetPlayer(0);

    public static bool MenuBackDown()
    {
        return Input.GetButtonDown(MENU_BACK);
    }

    public static bool GetAnyButton()
    {
        // True if any action was pressed this frame.
        for (int action = 0; action < ACTION_COUNT; action++)
        {
            if (Input.GetButtonDown(action))
            {
                return true;
            }
        }

        return false;
    }
}
