using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Photon.Pun;
using Photon.Realtime;
using SimpleFileBrowser;
using Steamworks;
using TwitchChatConnect.Client;
using UnityEngine;
using EventType = LocalPlayWebGameManager.LocalPlayEventType;

// The typed commands of the phones' web page (through the game server's stand-in), the Twitch chat and the folder dialog.
public static class Phones
{
    private static readonly HashSet<string> s_moderated = new HashSet<string>();

    public static bool Execute(string[] words, string rest)
    {
        string text = words.Length > 2 ? rest.Substring(rest.IndexOf(' ') + 1) : "";
        switch (words[0])
        {
            case "join":
                var props = new Hashtable { { PhotonPlayerRoomExtensions.PLAYER_ID_PROP, words[1] } };
                foreach (string pair in words.Skip(2))
                {
                    string[] kv = pair.Split('=', 2);
                    props[kv[0]] = kv[1] == "true" ? true : kv[1];
                }
                Console.WriteLine(PhotonStandIn.Join(words[1], null, props) == null ? "no room to join" : "joined " + words[1]);
                return true;
            case "leave":
                PhotonStandIn.Leave(words[1]);
                return true;
            case "rpc":
                string args = words.Length > 3 ? text.Substring(words[2].Length + 1) : "";
                PhotonStandIn.CallRpcFromPlayer(PhotonStandIn.Find(words[1]), words[2], args.Length == 0 ? new object[0]
                    : args.Split(" | ").Select(a => a.StartsWith('[') ? a.Trim('[', ']').Split(';') : (object)a).ToArray());
                return true;
            case "rename":
                var renamed = PhotonStandIn.Find(words[1]);
                renamed.NickName = words[2];
                PhotonStandIn.SetPlayerProperties(renamed, new Hashtable { { (byte)255, words[2] } });
                return true;
            case "dub":
                Send(words[1], EventType.DubSubmitted, JsonUtility.ToJson(new LocalPlayWebGameManager.LocalPlayDubSubmission
                {
                    id = Guid.NewGuid().ToString("N"), dub = text, playerID = PlayerId(words[1]), languageCode = WtdTtsManager.GetDefaultLanguage(),
                }));
                return true;
            case "vote":
                string[] dubIds = VotableDubs(PlayerId(words[1]));
                foreach (string choice in words.Skip(2))
                {
                    string vote = $"{{\"dubID\":\"{dubIds[int.Parse(choice) - 1]}\",\"votingPlayerID\":\"{PlayerId(words[1])}\"}}";
                    Send(words[1], EventType.VoteSubmitted, vote);
                }
                return true;
            case "start":
            case "skip":
            case "newroom":
            case "ready":
                var type = words[0] == "start" ? EventType.ClientTriggeredStartGame : words[0] == "skip" ? EventType.SkipIntro
                    : words[0] == "newroom" ? EventType.ClientTriggeredNewRoom : EventType.ReadyForNextGameEvent;
                Send(words.Length > 1 ? words[1] : FirstPhone(), type, null);
                return true;
            case "cancel":
                if (FileBrowser.IsOpen)
                {
                    FileBrowser.Cancel();
                }
                else
                {
                    Send(words.Length > 1 ? words[1] : FirstPhone(), EventType.ClientCancelledStartGame, null);
                }
                return true;
            case "modlogin":
                Moderate(words[1], ModerationEventType.VerifyPassword, new VerifyModerationPasswordEvent { playerId = PlayerId(words[1]), password = text });
                return true;
            case "approve":
            case "reject":
                foreach (string dubId in ModerationDubs().Where((id, i) => words.Length < 3 ? !s_moderated.Contains(id) : words.Skip(2).Contains((i + 1).ToString())))
                {
                    s_moderated.Add(dubId);
                    Moderate(words[1], ModerationEventType.ApprovalSubmitted, new ModerationApprovalEvent
                    {
                        password = SaveDataManager.Instance.GetGameSettings().moderationPassword, dubId = dubId, approved = words[0] == "approve",
                    });
                }
                return true;
            case "drop":
                PhotonStandIn.DropConnection();
                return true;
            case "refuse":
                PhotonStandIn.RefuseConnections = words.Length < 2 || words[1] != "off";
                return true;
            case "chat":
                TwitchChatClient.ReceiveChatLine(words[1], text);
                return true;
            case "chatlost":
                TwitchChatClient.SimulateConnectionLost();
                return true;
            case "pick":
                FileBrowser.Answer(rest);
                return true;
            case "subscribe":
                Console.WriteLine("subscribed item " + SteamStandIn.Subscribe(words[1], text));
                return true;
        }
        return false;
    }

    private static void Send(string phone, EventType type, object content)
    {
        PhotonStandIn.RaiseFromPlayer(PhotonStandIn.Find(phone), (byte)type, content);
    }

    private static void Moderate(string phone, ModerationEventType type, object payload)
    {
        Send(phone, EventType.ModerationEvent, JsonUtility.ToJson(new ModerationEvent(type, payload)));
    }

    private static string PlayerId(string phone)
    {
        return PhotonStandIn.Find(phone).GetInternalPlayerID();
    }

    private static string FirstPhone()
    {
        return PhotonNetwork.CurrentRoom.Players.Values.Where(p => !p.IsLocal).OrderBy(p => p.ActorNumber).First().NickName;
    }

    private static string[] VotableDubs(string playerId)
    {
        var content = (IDictionary)PhotonStandIn.SentEvents.Last(e => e.Code == (byte)EventType.VoteTime).Content;
        return (string[])((IDictionary)content[playerId])["dubIds"];
    }

    private static IEnumerable<string> ModerationDubs()
    {
        int roundStart = PhotonStandIn.SentEvents.FindLastIndex(e => e.Code == (byte)EventType.EnterDubTime);
        return PhotonStandIn.SentEvents.Skip(roundStart + 1).Where(e => e.Code == (byte)EventType.ModerationEvent)
            .Select(e => JsonUtility.FromJson<ModerationEvent>((string)e.Content))
            .Where(e => e.eventType == (int)ModerationEventType.DubSubmitted)
            .Select(e => e.GetEventObject<DubId>().id)
            .Distinct().ToList();
    }

    [Serializable]
    private class DubId
    {
        public string id;
    }
}
