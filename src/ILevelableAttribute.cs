/*
 * Declares an attribute with a settable level and a maximum level.
 */
namespace NorseDemigods;

public interface ILevelableAttribute
{
    int AttributeLevel { get; set; }
    int AttributeMaxLevel { get; }

    int GetMaxLevel();
}
