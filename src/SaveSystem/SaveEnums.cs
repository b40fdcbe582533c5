/*
 * The game a save belongs to, and the local folder a save is kept in.
 */
namespace Galnefen.SaveSystem
{
    public enum VoGame
    {
        None
    }

    public enum SaveLocation
    {
        Default,
        Settings
    }
}
