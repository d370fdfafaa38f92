/*
 * Declares an internal class that has no members and no behavior.
 */
namespace MelleZo
{
    internal class KeyboardOperationManager
    {
       
    }
}
