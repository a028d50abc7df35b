/*
 * Chat message that comes with a channel reward redemption; it carries the reward id and always
 * has zero bits.
 */
namespace TwitchChatConnect.Data
{
    public class TwitchChatReward : TwitchChatMessage
    {
        public TwitchChatReward(TwitchUser user, string message, string customRewardId) : base(user, message, 0)
        {
            CustomRewardId = customRewardId;
        }

        public string CustomRewardId { get; }
    }
}
