/*
 * Saves a player's demigod progress as a versioned ZPackage, stored as base64 under one
 * custom-data key on the character, and reads it back. Load must read fields in the order Save
 * writes them: version, infused count, each name, active name, energy. Missing, empty or
 * unreadable data yields a fresh state.
 */
using System;
using System.Collections.Generic;
using Jotunn;
using Jotunn.Managers;

namespace NorseDemigods
{
    public class PlayerSaveData
    {
        public const ushort DataVersion      = 1;

        private const string SaveKey = "NorseDemigodSave";

        // ── Demigod/Energy state ───────────────────────────────────────────────
        public HashSet<string> InfusedDemigods { get; } =
            new HashSet<string>(StringComparer.Ordinal);
        public string ActiveDemigodName { get; set; } = string.Empty;
        public int    Energy            { get; set; }

        // ── Persistence ────────────────────────────────────────────────────────
        public void Save(Player player)
        {
            var pkg = new ZPackage();
            // The version is written first so Load can check it before reading anything else.
            pkg.Write(DataVersion);

            pkg.Write(InfusedDemigods.Count);
            foreach (string n in InfusedDemigods) pkg.Write(n);
            // A null name is written as an empty string.
            pkg.Write(ActiveDemigodName ?? string.Empty);
            pkg.Write(Energy);

            player.m_customData[SaveKey] = pkg.GetBase64();
        }

        public static void Delete(Player player)
        {
            player.m_customData.Remove(SaveKey);
        }

        public static PlayerSaveData Load(Player player)
        {
            var data = new PlayerSaveData();

            if (!player.m_customData.TryGetValue(SaveKey, out string base64) ||
                string.IsNullOrEmpty(base64))
                return data;

            try
            {
                var pkg = new ZPackage(base64);
                // A stored version of 0 skips every field and returns the default state.
                if (pkg.ReadUShort() >= 1)
                {
                    int infused = pkg.ReadInt();
                    for (int i = 0; i < infused; i++) data.InfusedDemigods.Add(pkg.ReadString());
                    data.ActiveDemigodName = pkg.ReadString();
                    data.Energy            = pkg.ReadInt();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(
                    $"Unable to read the saved data from custom data key '{SaveKey}'.\n{ex}");
                // A read that fails partway discards the partly filled instance and returns a
                // fresh one.
                return new PlayerSaveData();
            }

            return data;
        }
    }
}
