/*
 * Only dead `using StateManagement;` lines name this namespace; a namespace exists for them only
 * if it holds a type.
 */
namespace StateManagement
{
    internal static class StateManagementNamespace
    {
    }
}
