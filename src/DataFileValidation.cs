using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Jotunn.Managers;

namespace NorseDemigods
{
    // The client and the server both read their data files.
    // When the hashes of those files are different, the client is refused
    // instead of playing on with mismatched rules.
    internal static class DataFileValidation
    {
        public const string RpcName = "NorseDemigods-DataFileHashes";

        private const string DemigodsFileName = "Demigods.yaml";
        private const string ConsumablesFileName = "Consumables.json";

        // The file that is compiled into the mod, used when there is no file next to it.
        private const string DemigodsResourceName = "NorseDemigods.DefaultDemigods.yaml";

        // A file that is not there.
        private const string MissingFileHash = "missing";

        private static Dictionary<string, string> localHashes;
        private static string pendingErrorMessage;

        public static void OnConnecting()
        {
            pendingErrorMessage = null;
        }

        // Called on the client. Compares the server's data-file hashes with the client's own.
        public static void RPC_DataFileHashes(ZRpc rpc, string serverHashesText)
        {
            var serverHashes = ParseHashes(serverHashesText);
            var localHashes = GetLocalHashes();

            var mismatches = new List<string>();
            foreach (var serverHash in serverHashes)
            {
                string localHash;
                if (!localHashes.TryGetValue(serverHash.Key, out localHash) ||
                    !string.Equals(localHash, serverHash.Value, StringComparison.Ordinal))
                {
                    mismatches.Add(serverHash.Key);
                }
            }
            foreach (var localEntry in localHashes)
            {
                if (localEntry.Value != MissingFileHash && !serverHashes.ContainsKey(localEntry.Key))
                {
                    mismatches.Add(localEntry.Key);
                }
            }

            if (mismatches.Count == 0)
            {
                Jotunn.Logger.LogInfo("Data files match the server.");
                return;
            }

            var fileNames = string.Join(", ", mismatches.ToArray());
            pendingErrorMessage = Helper.SafeFormat(NorseDemigods.Localization.TryTranslate("$error_datafiles_mismatch"), fileNames);
            Jotunn.Logger.LogError($"Disconnecting: the server uses different data files ({fileNames}).");

            ZNet.SetExternalError(ZNet.ConnectionStatus.ErrorVersion);
            rpc.GetSocket().Close();
        }

        public static string GetServerHashesText()
        {
            var hashes = GetLocalHashes();
            var parts = new List<string>();
            foreach (var hash in hashes)
            {
                if (hash.Value != MissingFileHash)
                {
                    parts.Add(hash.Key + "=" + hash.Value);
                }
            }
            return string.Join(";", parts.ToArray());
        }

        // The reason to show in the disconnect dialog. Only set when data files mismatched.
        public static string TakePendingErrorMessage()
        {
            var message = pendingErrorMessage;
            pendingErrorMessage = null;
            return message;
        }

        private static Dictionary<string, string> GetLocalHashes()
        {
            if (localHashes == null)
            {
                var folder = Helper.GetModFolder() ?? Path.GetDirectoryName(typeof(DataFileValidation).Assembly.Location);
                // When there is no Demigods.yaml in the mod folder, the mod uses its built-in one,
                // so that one is hashed instead.
                var demigodsYaml = ReadFileText(Path.Combine(folder, DemigodsFileName))
                                   ?? ReadResourceText(DemigodsResourceName);

                localHashes = new Dictionary<string, string>
                {
                    {DemigodsFileName, GetHash(demigodsYaml)},
                    {ConsumablesFileName, GetHash(ReadFileText(Path.Combine(folder, ConsumablesFileName)))},
                };
            }
            return localHashes;
        }

        // "Demigods.yaml=0123456789ABCDEF;Consumables.json=0123456789ABCDEF" -> name -> hash.
        private static Dictionary<string, string> ParseHashes(string hashesText)
        {
            var hashes = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(hashesText))
            {
                return hashes;
            }

            var entries = hashesText.Split(';');
            foreach (var entry in entries)
            {
                var separatorIndex = entry.IndexOf('=');
                if (separatorIndex <= 0)
                {
                    continue;
                }
                hashes[entry.Substring(0, separatorIndex)] = entry.Substring(separatorIndex + 1);
            }
            return hashes;
        }

        private static string ReadFileText(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            return File.ReadAllText(path);
        }

        private static string ReadResourceText(string resourceName)
        {
            using (var stream = typeof(DataFileValidation).Assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        // Line breaks vary by git settings between Windows and Linux servers, so they are normalized first.
        private static string GetHash(string text)
        {
            if (text == null)
            {
                return MissingFileHash;
            }

            var normalized = text.Replace("\r\n", "\n").Replace("\r", "\n").Trim();
            using (var sha256 = SHA256.Create())
            {
                var bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(normalized));
                return BitConverter.ToString(bytes).Replace("-", string.Empty);
            }
        }
    }
}
