// Stand-in for the maker's device library TifBase (not served by any registry).
namespace TifBase.Robotics.Enumerations;

/// <summary>The product generation that the catalog gives each model, newer ones higher.</summary>
public enum Generation
{
    Unknown,
    First,
    Second,
    Third
}
