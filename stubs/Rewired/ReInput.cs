// Stand-in for Rewired: ReInput, whose players hands out the one Player.
namespace Rewired
{
    public static class ReInput
    {
        public class PlayerHelper
        {
            private readonly Player _player = new Player();

            public Player GetPlayer(int playerId)
            {
                return _player;
            }
        }

        public static PlayerHelper players { get; } = new PlayerHelper();
    }
}
