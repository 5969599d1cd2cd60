/*
 * The two themes that choose which icon set is used.
 */
namespace Framework.Library.Enum
{
    public enum UIStyle { Consumer, Commercial }
}
