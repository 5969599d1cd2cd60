/*
 * The two DPI levels that icon names distinguish: 96 and 120.
 */
namespace Framework.Library.Enum
{
    public enum DPISetting { D96, D120 }
}
