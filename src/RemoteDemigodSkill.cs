/*
 * A request goes from Request to RPC_Request, which checks admin rights by socket host name, and
 * then to HandleRequest. HandleRequest looks for exactly one ready player whose trimmed name
 * matches, ignoring case. The host applies a change to itself directly; any other target gets
 * RPC_Apply and replies through RPC_TargetResult. pendingRequesters pairs each reply with the
 * waiting requester. SendResult prints locally when the requester is this machine and sends
 * ResultRpcName otherwise. The server must register the request and target-result RPCs, and
 * clients the apply and result RPCs.
 */
using System.Collections.Generic;

namespace NorseDemigods
{
    // Changes the demigod skill of an online player by name.
    // A skill exists on the machine that owns the character, so the server
    // forwards the change to that client and sends the result back to the requester.
    internal static class RemoteDemigodSkill
    {
        public const string RequestRpcName = "NorseDemigods-DemigodSkillRequest";
        public const string ApplyRpcName = "NorseDemigods-DemigodSkillApply";
        public const string TargetResultRpcName = "NorseDemigods-DemigodSkillTargetResult";
        public const string ResultRpcName = "NorseDemigods-DemigodSkillResult";

        /// <summary>
        /// Keyed by target UID, holding a queue because one target can have several requests
        /// pending. Each reply from that target goes to its oldest waiting requester, and the entry
        /// is removed when its queue is empty.
        /// </summary>
        private static readonly Dictionary<long, Queue<long>> pendingRequesters = new Dictionary<long, Queue<long>>();

        public static void RegisterServerRpcs(ZRpc rpc)
        {
            rpc.Register(RequestRpcName, new System.Action<ZRpc, int, string>(RPC_Request));
            rpc.Register(TargetResultRpcName, new System.Action<ZRpc, string>(RPC_TargetResult));
        }

        public static void RegisterClientRpcs(ZRpc rpc)
        {
            rpc.Register(ApplyRpcName, new System.Action<ZRpc, int>(RPC_Apply));
            rpc.Register(ResultRpcName, new System.Action<ZRpc, string>(RPC_Result));
        }

        // Server.
        private static void RPC_Request(ZRpc rpc, int levels, string playerName)
        {
            ZNetPeer peer = ZNet.instance.GetPeer(rpc);
            // A peer that is not yet ready gets no reply at all.
            if (peer == null || !peer.IsReady())
            {
                return;
            }

            // Never trust an admin flag sent by the client itself.
            // IsAdmin is checked by socket host name on the server.
            if (!ZNet.instance.IsAdmin(rpc.GetSocket().GetHostName()))
            {
                Jotunn.Logger.LogWarning($"Player '{peer.m_playerName}' tried to change the demigod skill of '{playerName}' without being an admin.");
                SendResult(peer.m_uid, "Only admins can change other players' demigod skill.");
                return;
            }

            // The server acts for the peer using its own UID and name, so the result goes back to
            // that peer.
            HandleRequest(peer.m_uid, peer.m_playerName, levels, playerName);
        }

        // Server, sent by the client that owns the character.
        private static void RPC_TargetResult(ZRpc rpc, string message)
        {
            ZNetPeer peer = ZNet.instance.GetPeer(rpc);
            if (peer == null)
            {
                return;
            }

            Queue<long> requesters;
            // A reply that no requester is waiting for is dropped.
            if (!pendingRequesters.TryGetValue(peer.m_uid, out requesters) || requesters.Count == 0)
            {
                return;
            }

            long requesterUid = requesters.Dequeue();
            if (requesters.Count == 0)
            {
                pendingRequesters.Remove(peer.m_uid);
            }

            SendResult(requesterUid, message);
        }

        // Client.
        private static void RPC_Apply(ZRpc rpc, int levels)
        {
            // The result text goes back over the same connection, which is the server's.
            rpc.Invoke(TargetResultRpcName, ApplyLocally(levels));
        }

        // Client.
        private static void RPC_Result(ZRpc rpc, string message)
        {
            ShowMessage(message);
        }

        public static void Request(int levels, string playerName)
        {
            if (ZNet.instance == null)
            {
                return;
            }

            // A host or single-player game handles the request in-process with its own UID. A
            // client sends it to the server, and nothing happens when there is no network
            // instance.
            if (ZNet.instance.IsServer())
            {
                HandleRequest(ZNet.GetUID(), Game.instance.GetPlayerProfile().GetName(), levels, playerName);
            }
            else
            {
                ZNetPeer serverPeer = ZNet.instance.GetServerPeer();
                if (serverPeer != null)
                {
                    serverPeer.m_rpc.Invoke(RequestRpcName, levels, playerName);
                }
            }
        }

        public static void ShowMessage(string message)
        {
            Jotunn.Logger.LogInfo(message);
            if (global::Console.instance != null)
            {
                global::Console.instance.Print(message);
            }
        }

        // Server.
        private static void HandleRequest(long requesterUid, string requesterName, int levels, string playerName)
        {
            string name = playerName.Trim();
            var players = new List<System.Collections.Generic.KeyValuePair<long, string>>();
            var availableNames = new List<string>();
            var matches = new List<long>();

            // A listen-server host is a player too, so it is listed under its own UID; a dedicated
            // server is not.
            if (!ZNet.instance.IsDedicated() && Game.instance != null)
            {
                players.Add(new System.Collections.Generic.KeyValuePair<long, string>(
                    ZNet.GetUID(), Game.instance.GetPlayerProfile().GetName()));
            }

            foreach (ZNetPeer peer in ZNet.instance.GetPeers())
            {
                if (peer.IsReady())
                {
                    players.Add(new System.Collections.Generic.KeyValuePair<long, string>(peer.m_uid, peer.m_playerName));
                }
            }

            foreach (var player in players)
            {
                string playerNameOnline = player.Value ?? string.Empty;
                availableNames.Add("'" + playerNameOnline + "'");
                // Names are trimmed and compared ignoring case. Example: "Ragnar" and "ragnar "
                // both online both match, so the count check below refuses the change.
                if (string.Equals(playerNameOnline.Trim(), name, System.StringComparison.OrdinalIgnoreCase))
                {
                    matches.Add(player.Key);
                }
            }

            if (matches.Count == 0)
            {
                string available = availableNames.Count > 0 ? string.Join(", ", availableNames.ToArray()) : "none";
                SendResult(requesterUid, "No online player is named '" + name + "'. Online players: " + available + ".");
                return;
            }

            if (matches.Count > 1)
            {
                SendResult(requesterUid, matches.Count + " online players are named '" + name + "', so no demigod skill was changed.");
                return;
            }

            long targetUid = matches[0];
            Jotunn.Logger.LogInfo($"Player '{requesterName}' is changing the demigod skill of '{name}' by {levels} levels.");

            // The host is the target, so no round trip is needed.
            if (targetUid == ZNet.GetUID())
            {
                SendResult(requesterUid, ApplyLocally(levels));
                return;
            }

            Queue<long> requesters;
            if (!pendingRequesters.TryGetValue(targetUid, out requesters))
            {
                requesters = new Queue<long>();
                pendingRequesters[targetUid] = requesters;
            }
            // The requester is queued before Apply is sent, so it is already waiting when the
            // reply arrives.
            requesters.Enqueue(requesterUid);
            ZNet.instance.GetPeer(targetUid).m_rpc.Invoke(ApplyRpcName, levels);
        }

        //Server.
        private static void SendResult(long requesterUid, string message)
        {
            // When the requester is this machine, the message goes to the local console instead of
            // over RPC.
            if (requesterUid == ZNet.GetUID())
            {
                ShowMessage(message);
                return;
            }

            Jotunn.Logger.LogInfo(message);
            ZNetPeer peer = ZNet.instance.GetPeer(requesterUid);
            if (peer != null)
            {
                peer.m_rpc.Invoke(ResultRpcName, message);
            }
        }

        // Client.
        private static string ApplyLocally(int levels)
        {
            Player player = Player.m_localPlayer;
            string name = Game.instance != null ? Game.instance.GetPlayerProfile().GetName() : string.Empty;
            if (player == null || player.IsDead())
            {
                return $"'{name}' is not spawned right now, so the demigod skill was not changed.";
            }

            Demigod demigod;
            if (!Helper.TryGetDemigod<Demigod>(player, out demigod))
            {
                return $"'{name}' is not a demigod, so the demigod skill was not changed.";
            }

            Skills skills = player.m_skills;
            Skills.Skill skill = skills.GetSkill(NorseDemigods.Instance.SkillDemigod);
            int previousLevel = UnityEngine.Mathf.FloorToInt(skill.m_level);
            // The level is clamped to 0..100. Example: 95.4 plus 10 gives 100, reported as from 95
            // to 100, and 3.7 minus 10 gives 0.
            skill.m_level = UnityEngine.Mathf.Clamp(skill.m_level + levels, 0f, 100f);
            if (skills.m_useSkillCap)
            {
                skills.RebalanceSkills(NorseDemigods.Instance.SkillDemigod);
            }
            // Read after RebalanceSkills, so the reported level includes any change that call
            // made.
            int currentLevel = UnityEngine.Mathf.FloorToInt(skill.m_level);

            player.Message(MessageHud.MessageType.TopLeft, "An admin changed your demigod skill level to " + currentLevel + ".");
            return "Demigod skill of '" + name + "' changed from level " + previousLevel + " to " + currentLevel + ".";
        }
    }
}
