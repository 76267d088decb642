/*
 * App theme choices: default, light or dark.
 */
namespace PriteTia.Models
{
    public enum Theme
    {
        Default,
        Light,
        Dark
    }
}
