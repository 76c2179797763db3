/*
 * Declares an attribute with a settable level and a list of consumables.
 */
namespace NorseDemigods;

public interface IUpgradableAttribute
{
    int AttributeLevel { get; set; }
    string[] Consumables { get; }
}
