/*
 * Behaves exactly as DemigodFenrir; its SetupConfigs binds nothing, so it adds no config entries.
 */
using BepInEx.Configuration;
using System.Security.Cryptography;
using UnityEngine;
using static NorseDemigods.NorseDemigods;

namespace NorseDemigods.Demigods
{
    public class DemigodSaiyan : DemigodFenrir
    {
        private static void SetupConfigs(ConfigFile config, string category)
        {
        }
    }
}
