/*
 * Inherits all of DemigodFenrir's behaviour; its empty SetupConfigs binds no settings.
 */
using BepInEx.Configuration;

namespace NorseDemigods.Demigods;

public class DemigodSaiyan : DemigodFenrir
{
    #region Configuration
    private new static void SetupConfigs(ConfigFile config, string category)
    {
    
    }
    #endregion
}
